/*
 * Matches printers while ignoring their stored configuration.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrinterDriverCore.Models;

public class PrinterInfoComparerExcludingConfig : IEqualityComparer<PrinterInfo>
{
    public bool Equals(PrinterInfo? x, PrinterInfo? y)
    {
        // Names compare as FriendlyName, falling back to Name, and ports compare by URI. If x uses
        // IPP, the driver is skipped. Otherwise driver model and major.minor version must match,
        // so 5.2.1 equals 5.2.7.
        return (x?.FriendlyName ?? x?.Name) == (y?.FriendlyName ?? y?.Name) &&
               x?.PortInfo == y?.PortInfo &&
               (x?.PortInfo.PortType == PortType.Ipp ||
                 (x?.PrinterDriverInfo.Version.ToString(2) == y?.PrinterDriverInfo.Version.ToString(2) &&
                  x?.PrinterDriverInfo.Model == y?.PrinterDriverInfo.Model));
    }

    public int GetHashCode([DisallowNull] PrinterInfo obj)
    {
        // The hash mirrors Equals: IPP printers leave out driver data, so equal printers hash
        // alike.
        return obj.PortInfo.PortType == PortType.Ipp
            ? HashCode.Combine(obj.FriendlyName ?? obj.Name, obj.PortInfo)
            : HashCode.Combine(obj.FriendlyName ?? obj.Name, obj.PortInfo, obj.PrinterDriverInfo?.Version.ToString(2),
                obj.PrinterDriverInfo?.Model);
    }
}
