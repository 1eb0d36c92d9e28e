/*
 * Only FennoNoDeviceSpool counts as accounted by the terminal; every other printing method returns
 * false.
 */
using DesktopClient.Shared.Configuration;

namespace DesktopClient.Shared.Extensions
{
    public static class PrintingMethodExtensions
    {
        public static bool IsAccountedByTerminal(this PrintingMethod printingMethod)
            => printingMethod == PrintingMethod.FennoNoDeviceSpool;
    }
}
