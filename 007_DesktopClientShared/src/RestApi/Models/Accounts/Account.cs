namespace DesktopClient.Shared.RestApi.Models.Accounts;

/// <summary>
/// A payment account of the user; Type is "credit", "quota" or "costCenter".
/// </summary>
public class Account
{
    public string Reference { get; set; }
    public string Name { get; set; }
    public string Type { get; set; }
    public Limits? Limits { get; set; }

    public bool IsCredit => Type == "credit";
    public bool IsQuota => Type == "quota";
    public bool IsExternalAccount => Reference == "externalAccount";
}

/// <summary>
/// Remaining limits of an account; a null member means no limit.
/// </summary>
public class Limits
{
    public double? Price { get; set; }
    public int? Total { get; set; }
    public int? Color { get; set; }
    public int? Mono { get; set; }
    public int? Scan { get; set; }
    public int? DenyAccess { get; set; }
}
