/*
 * Fallback-printer lookup response with a result value and a printer, both nullable.
 */
using DesktopClient.Shared.RestApi.Models;

namespace DesktopClient.Shared.Models.Services.LocalJob
{
    public class GetFallbackPrinterResponse
    {
        public GetFallbackPrinterResult? Result { get; set; }
        public Printer? Printer { get; set; }
    }
}
