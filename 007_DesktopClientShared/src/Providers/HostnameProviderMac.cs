/*
 * Gives the local DNS host name in invariant upper case, adding a trailing dot to names containing
 * ".local".
 */
namespace DesktopClient.Shared.Providers
{
    public class HostnameProviderMac : IHostnameProvider
    {
        public string Hostname()
        {
            var hostname = System.Net.Dns.GetHostName().ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            // MYMAC.LOCAL becomes MYMAC.LOCAL., while MYMAC.LOCAL. is returned unchanged, so the
            // dot is never doubled.
            if (hostname.Contains(".local", System.StringComparison.OrdinalIgnoreCase) &&
                !hostname.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith('.'))
                hostname += ".";
            return hostname;
        }
    }
}
