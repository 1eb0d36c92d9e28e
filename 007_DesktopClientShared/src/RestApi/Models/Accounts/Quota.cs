namespace DesktopClient.Shared.RestApi.Models.Accounts;

public class QuotaInfo
{
    public IEnumerable<Quota> Quotas { get; set; } = [];
}

/// <summary>
/// Counter 4 counts money, the others pages; Period 5 means the last X days.
/// </summary>
public class Quota
{
    public int QuotaGroupId { get; set; }
    public string Name { get; set; }
    public int Counter { get; set; }
    public double CounterLimit { get; set; }
    public double CounterValue { get; set; }
    public double TotalBoost { get; set; }
    public int Period { get; set; }
    public DateTime ValidFrom { get; set; }
    public DateTime ValidTill { get; set; }
}
