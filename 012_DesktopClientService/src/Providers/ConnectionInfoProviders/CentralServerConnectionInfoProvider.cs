/*
 * Exposes the central server address and port from the current connection options as a
 * ConnectionInfo, and raises ConnectionInfoChanged whenever those options change. The change
 * subscription is made in the constructor and released in Dispose.
 */
using System;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Configuration.Options;
using Sellerex.Options;

namespace DesktopClient.Service.Providers.ConnectionInfoProviders;

internal class CentralServerConnectionInfoProvider : ICentralServerConnectionInfoProvider
{
    private readonly OptionsMonitorExtended<ConnectionOptions> _optionsMonitor;
    private readonly IDisposable _optionsChanged;
    private bool disposedValue;

    /// <summary>
    /// Builds a new instance on every read from the options' current value, so it always reflects
    /// the latest ServerAddress and ServerPort; the third argument is always null here.
    /// </summary>
    public ConnectionInfo ConnectionInfo => new(
        _optionsMonitor.CurrentValue.ServerAddress,
        _optionsMonitor.CurrentValue.ServerPort,
        null);

    public event EventHandler<ConnectionInfo> ConnectionInfoChanged;

    public CentralServerConnectionInfoProvider(OptionsMonitorExtended<ConnectionOptions> optionsMonitor)
    {
        _optionsMonitor = optionsMonitor;
        // The returned registration is kept so Dispose can stop change notifications.
        _optionsChanged = _optionsMonitor.OnChange(OnOptionsChanged);
    }

    private void OnOptionsChanged(ConnectionOptions options)
    {
        // Ignores the passed options and reads ConnectionInfo, which pulls the same current values
        // from the monitor.
        ConnectionInfoChanged?.Invoke(this, ConnectionInfo);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                _optionsChanged.Dispose();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
