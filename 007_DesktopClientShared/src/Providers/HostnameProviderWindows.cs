/*
 * Returns the local DNS host name in invariant upper case, with no suffix handling.
 */
namespace DesktopClient.Shared.Providers
{
    public class HostnameProviderWindows : IHostnameProvider
    {
        public string Hostname()
        {
            return System.Net.Dns.GetHostName().ToUpper(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
