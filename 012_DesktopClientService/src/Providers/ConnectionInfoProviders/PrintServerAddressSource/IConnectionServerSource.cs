/*
 * Disposable source of connection info that raises ConnectionInfoChanged with the new value when
 * it changes.
 */
using DesktopClient.Shared.Configuration;

namespace DesktopClient.Service.Providers.ConnectionInfoProviders.PrintServerAddressSource
{
    internal interface IConnectionServerSource : IDisposable
    {
        event EventHandler<ConnectionInfo> ConnectionInfoChanged;

        public ConnectionInfo ConnectionInfo { get; }
    }
}
