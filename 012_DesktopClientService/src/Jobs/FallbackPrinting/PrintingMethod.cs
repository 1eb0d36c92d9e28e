/*
 * Chooses fallback printing via FennoNoDeviceSpool or via a device printer port.
 */
namespace DesktopClient.Service.Jobs.FallbackPrinting
{
    internal enum PrintingMethod
    {
        FennoNoDeviceSpool,
        DevicePrinterPort
    }
}
