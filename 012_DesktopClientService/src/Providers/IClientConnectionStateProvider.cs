/*
 * Exposes connection state and connect/disconnect events; ServerConfigurationProvider resets its
 * cached config on ClientConnected.
 */
namespace DesktopClient.Service.Providers
{
    internal interface IClientConnectionStateProvider
    {
        event EventHandler ClientConnected;
        event EventHandler ClientDisconnected;

        bool IsConnected { get; }
    }
}
