using System.Net;

namespace DesktopClient.PrintMonitor.MacOS;

internal static class NetUtils
{
    public static bool IsLocalhostAddress(string host)
    {
        return string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
               || string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase)
               || (IPAddress.TryParse(host.Trim('[', ']'), out var address) && IPAddress.IsLoopback(address));
    }
}
