namespace DesktopClient.Shared.Models.Services.LocalJob;

public enum GetFallbackPrinterResult
{
    Closed,
    Expired,
    DirectPrint,
    PullPrint
}
