/*
 * Capture outcome, either Success (default zero) or the step that failed.
 */
namespace DesktopClient.Agent.Library.Services.PrinterProvisioning;

public enum CaptureResultType
{
    Success,
    FailedExportingPrinter,
    FailedUploadingDriver,
    FailedUploadingConfiguration
}
