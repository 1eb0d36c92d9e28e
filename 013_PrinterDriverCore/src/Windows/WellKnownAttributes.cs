using System.Runtime.Versioning;
using Vanara.PInvoke;

namespace PrinterDriverCore.Windows
{
    [SupportedOSPlatform("windows")]
    static class WellKnownAttributes
    {
        /// <summary>
        /// Printer attribute flags applied to every printer this component adds.
        /// </summary>
        public static readonly WinSpool.PRINTER_ATTRIBUTE RequiredAttributes = (WinSpool.PRINTER_ATTRIBUTE)6656;
    }
}
