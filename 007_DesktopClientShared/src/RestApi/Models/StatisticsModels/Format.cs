namespace DesktopClient.Shared.RestApi.Models.StatisticsModels;

/// <summary>
/// Sheet format reported in statistics; the numbers follow the job processor's Paper values.
/// </summary>
public enum Format
{
    None = 0,
    A4 = 5,
    A3 = 6,
    OtherSize = 7,
    OtherSize2 = 12,
    A5 = 14,
    B4 = 15,
    B5 = 16,
    Folio = 17,
    Ledger = 18,
    Legal = 19,
    Letter = 20,
    Statement = 21
}
