namespace DesktopClient.Shared.RestApi.Models.Payments;

/// <summary>
/// Index of a payment counter; the values run from 0 without gaps.
/// </summary>
public enum Counter
{
    Other,
    A4,
    A4Color,
    A3,
    A5,
    B4,
    B5,
    Folio,
    Ledger,
    Legal,
    Letter,
    Statement
}
