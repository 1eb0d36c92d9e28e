/*
 * A printer counts as usable on macOS when it is reached over IPP, or when its driver platform
 * begins with the macOS platform name, ignoring case.
 */
using PrinterDriverCore.Models;
using Sellerex.Extensions;

namespace PrinterDriverCore.MacOs;

internal class PlatformCompatibilityComparer : IPlatformCompatibilityComparer
{
    public bool IsCompatible(PrinterInfo printerInfo)
    {
        return printerInfo.PortInfo.PortType == PortType.Ipp ||
               printerInfo.PrinterDriverInfo.Platform.StartsWith(WellKnownPlatforms.MacOs, StringComparison.InvariantCultureIgnoreCase);
    }
}
