namespace DesktopClient.Shared.RestApi.Models.Payments;

/// <summary>
/// A payment session on an account; State tracks how far the session got on the server.
/// </summary>
public class PaymentSession
{
    public int? Id { get; set; }
    public string Username { get; set; }
    public string Reference { get; set; }
    public SessionState State { get; set; }
    public List<Payment> Payments { get; set; } = [];
}

public class PaymentSessionResponse
{
    public int Id { get; set; }
}

public enum SessionState
{
    New,
    Created,
    PaymentCreated,
    PaymentCommited,
    PaymentAccounted
}
