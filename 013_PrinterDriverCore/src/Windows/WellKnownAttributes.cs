/*
 * Holds the printer attribute flags passed to each spooler AddPrinter call: complete-first
 * spooling, bidirectional support and raw-only data.
 */
using System.Runtime.Versioning;
using Vanara.PInvoke;

namespace PrinterDriverCore.Windows
{
    [SupportedOSPlatform("windows")]
    static class WellKnownAttributes
    {
        public static readonly WinSpool.PRINTER_ATTRIBUTE RequiredAttributes = WinSpool.PRINTER_ATTRIBUTE.PRINTER_ATTRIBUTE_DO_COMPLETE_FIRST | WinSpool.PRINTER_ATTRIBUTE.PRINTER_ATTRIBUTE_ENABLE_BIDI | WinSpool.PRINTER_ATTRIBUTE.PRINTER_ATTRIBUTE_RAW_ONLY;
    }
}
