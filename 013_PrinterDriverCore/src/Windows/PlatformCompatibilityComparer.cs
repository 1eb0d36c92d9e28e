/*
 * Treats IPP printers as compatible on every platform. Other printers are compatible only when
 * their driver platform equals the current platform, ignoring case.
 */
using PrinterDriverCore.Models;

namespace PrinterDriverCore.Windows;

internal class PlatformCompatibilityComparer : IPlatformCompatibilityComparer
{
    public bool IsCompatible(PrinterInfo printerInfo)
    {
        if (printerInfo.PortInfo.PortType == PortType.Ipp)
            return true;

        return string.Equals(printerInfo.PrinterDriverInfo.Platform, WellKnownPlatforms.CurrentPlatform, StringComparison.OrdinalIgnoreCase);
    }
}
