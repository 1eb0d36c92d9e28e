using DesktopClient.Service.Jobs.FallbackPrinting;

namespace DesktopClient.Service.Extensions;

internal static class PrintingMethodExtensions
{
    /// <summary>
    /// Only FennoNoDeviceSpool counts as accounted by the terminal; every other method returns
    /// false.
    /// </summary>
    public static bool IsAccountedByTerminal(this PrintingMethod printingMethod)
    {
        return printingMethod == PrintingMethod.FennoNoDeviceSpool;
    }
}
