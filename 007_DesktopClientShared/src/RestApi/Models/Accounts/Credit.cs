namespace DesktopClient.Shared.RestApi.Models.Accounts;

public class CreditBalance
{
    public double Amount { get; set; }
}

public class CreditInfo
{
    public CreditBalance Balance { get; set; }
}

/// <summary>
/// Payment session opened on a credit account; the reply carries the account balance.
/// </summary>
public class CreditSession
{
    public CreditBalance Balance { get; set; }
}
