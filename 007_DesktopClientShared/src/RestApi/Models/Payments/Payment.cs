namespace DesktopClient.Shared.RestApi.Models.Payments;

public class Payment
{
    public int? Id { get; set; }
    public DateTime? Closed { get; set; }
}

public class CreditPayment : Payment
{
    public double Amount { get; set; }
}

public class QuotaPayment : Payment
{
    public Resources Resources { get; set; }
}

/// <summary>
/// Counters are indexed by Counter.
/// </summary>
public class Resources
{
    public int[] Counters { get; set; }
    public double Amount { get; set; }
}
