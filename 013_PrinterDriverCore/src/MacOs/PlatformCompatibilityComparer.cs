/*
 * Treats a printer as usable on macOS when it is reached over IPP or when its driver's platform
 * string begins with the macOS name, ignoring case.
 */
using System;
using PrinterDriverCore.Models;

namespace PrinterDriverCore.MacOs
{
    internal class PlatformCompatibilityComparer : IPlatformCompatibilityComparer
    {
        public bool IsCompatible(PrinterInfo printerInfo)
        {
            return printerInfo.PortInfo.PortType == PortType.Ipp ||
                   printerInfo.PrinterDriverInfo.Platform.StartsWith(WellKnownPlatforms.MacOs, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
