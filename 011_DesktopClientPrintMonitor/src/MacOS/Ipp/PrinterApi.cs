/*
 * Asks CUPS for one printer's attributes through a new SharpIpp client, addressing the printer by
 * its supported URI and the fixed requesting user name. On failure it logs a warning and returns
 * null instead of throwing, so callers must handle a null response.
 */
using Microsoft.Extensions.Logging;

namespace DesktopClient.PrintMonitor.MacOS.Ipp;

internal static class PrinterApi
{
    public static async Task<SharpIpp.Models.GetPrinterAttributesResponse> GetPrinterAttributeAsync(Printer printer, ILogger logger)
    {
        var ippClient = new SharpIpp.SharpIppClient();
        var request = new SharpIpp.Models.GetPrinterAttributesRequest();
        PrepareRequest(printer, request);
        try
        {
            var response = await ippClient.GetPrinterAttributesAsync(request);
            logger.LogDebug("Printer attributes obtained. | Printer={PrinterName}", printer.PrinterName);
            return response;
        }
        catch (Exception e)
        {
            logger.LogWarning("Getting printer attributes failed. | Error={Message} | Printer={PrinterName}", e.Message, printer.PrinterName);
            return null;
        }
    }

    /// <summary>
    /// Sets the same target and user fields as the job requests but no job id, because this request
    /// is about the printer, not a job.
    /// </summary>
    private static void PrepareRequest(Printer printer, SharpIpp.Models.Abstractions.IIppPrinterRequest request)
    {
        request.PrinterUri = printer.PrinterUriSupported;
        request.RequestingUserName = Constants.RequestingUserName;
    }
}
