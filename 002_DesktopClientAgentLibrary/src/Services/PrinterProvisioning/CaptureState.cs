/*
 * Three capture steps, each with a matching Failed value in CaptureResultType.
 */
namespace DesktopClient.Agent.Library.Services.PrinterProvisioning;

public enum CaptureState
{
    ExportingPrinter,
    UploadingDriver,
    UploadingConfiguration
}
