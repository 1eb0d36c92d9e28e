/*
 * Formats a hardware address as uppercase hex byte pairs joined by a delimiter; for example, bytes
 * 0A 1B joined with ":" give "0A:1B".
 */
using System.Net.NetworkInformation;
using System.Linq;

namespace DesktopClient.Service.Extensions;

internal static class PhysicalAddressExtensions
{
    public static string Format(this PhysicalAddress address, string delimiter)
    {
        return string.Join(delimiter, address.GetAddressBytes().Select(x => x.ToString("X2")));
    }
}
