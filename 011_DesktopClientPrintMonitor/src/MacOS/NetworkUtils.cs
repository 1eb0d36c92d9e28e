using System.Net;
using System.Net.Sockets;

namespace DesktopClient.PrintMonitor.MacOS;

internal static class NetworkUtils
{
    /// <summary>
    /// First loopback port from start on that can be bound; start 0 lets the system pick one.
    /// </summary>
    public static int NextFreePort(int start)
    {
        for (var port = start; port <= IPEndPoint.MaxPort; port++)
        {
            try
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                var freePort = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return freePort;
            }
            catch (SocketException)
            {
                // in use, try the next one
            }
        }

        throw new InvalidOperationException($"No free port from {start}.");
    }
}
