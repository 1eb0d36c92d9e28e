/*
 * Keeps a cached list of the machine's IPv4 addresses on interfaces that are up and not loopback,
 * and raises IpAddressChanged when that set changes. The cache is filled lazily on the first read
 * of IPAddresses and refreshed by the NetworkChange.NetworkAddressChanged handler hooked in the
 * constructor. Both paths share one lock, and the event is raised outside it. Each lookup tries up
 * to three times, two seconds apart, and falls back to an empty array.
 */
using System.Net;
using System.Net.NetworkInformation;

using Microsoft.Extensions.Logging;

namespace DesktopClient.Shared.Providers
{
    public class IpAddressProvider
    {
        public event EventHandler<IPAddress[]> IpAddressChanged;

        public IPAddress[] IPAddresses
        {
            get
            {
                lock (_lock)
                {
                    // An empty result is not null, so it stays cached; a first read while the
                    // network is down can block about six seconds inside the lock.
                    return _ipAddresses ?? (_ipAddresses = LocalIpAddresses());
                }
            }
        }

        private IPAddress[] _ipAddresses;
        private readonly ILogger _logger;

        private readonly object _lock = new object();

        public IpAddressProvider(ILogger<IpAddressProvider> logger)
        {
            _logger = logger;
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
        }

        private bool DidIpAddressChanged(IPAddress[] first, IPAddress[] second)
        {
            if (first == null && second == null)
                return false;

            if (first == null || second == null)
                return true;

            return !first.OrderBy(t => t.ToString()).SequenceEqual(second.OrderBy(t => t.ToString()));
        }

        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            IPAddress[] ipAddresses;

            lock (_lock)
            {
                ipAddresses = LocalIpAddresses();

                if (!DidIpAddressChanged(_ipAddresses, ipAddresses))
                    return;

                _ipAddresses = ipAddresses;
            }

            // Raised after leaving the lock, so subscribers never run while holding _lock.
            IpAddressChanged?.Invoke(this, ipAddresses);
        }

        private IPAddress[] LocalIpAddresses()
        {
            int attempt = 3;
            while (attempt > 0)
            {
                try
                {
                    if (NetworkInterface.GetIsNetworkAvailable())
                    {
                        return GetIPAddresses().ToArray();
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning("Getting available networks failed. | Error={Message}", ex.Message);
                }

                attempt--;
                // The sleep also follows the last failed attempt, and an exception counts as an
                // attempt like an unavailable network.
                Thread.Sleep(2000);
            }

            return Array.Empty<IPAddress>();
        }

        private static IEnumerable<IPAddress> GetIPAddresses()
        {
            IEnumerable<NetworkInterface> notLoopback = NetworkInterface.GetAllNetworkInterfaces().Where(x => (x.NetworkInterfaceType != NetworkInterfaceType.Loopback && x.OperationalStatus == OperationalStatus.Up));
            foreach (IPAddress ipAddr in notLoopback.SelectMany(item => item.GetIPProperties().UnicastAddresses.Where(addr => addr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Select(addr => addr.Address)))
            {
                yield return ipAddr;
            }
        }
    }
}
