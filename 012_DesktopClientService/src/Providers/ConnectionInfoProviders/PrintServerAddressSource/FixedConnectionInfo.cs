using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Configuration.Options;
using Microsoft.Extensions.Options;
using System;


namespace DesktopClient.Service.Providers.ConnectionInfoProviders.PrintServerAddressSource;

/// <summary>
/// A source with a single address taken from ConnectionOptions when it is built. Later option
/// changes are not picked up.
/// </summary>
internal class FixedConnectionInfo : IConnectionServerSource
{
    private bool disposedValue;

    public ConnectionInfo ConnectionInfo { get; }

    // This source is static, so the event is never raised.
    public event EventHandler<ConnectionInfo>? ConnectionInfoChanged
    {
        // Adding and removing handlers does nothing because the address never changes, so no
        // handler is stored or kept alive.
        add { }
        remove { }
    }

    public FixedConnectionInfo(ConnectionOptions serverConnectionOptions)
    {
        ConnectionInfo = new ConnectionInfo(serverConnectionOptions.ServerAddress, serverConnectionOptions.ServerPort);
    }

    /// <inheritdoc/>
    public FixedConnectionInfo(IOptionsMonitor<ConnectionOptions> serverConnectionOptions)
        : this(serverConnectionOptions.CurrentValue)
    { }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            // This method is intentionally left blank as no unmanaged or IDisposable resources are held.
            // This implementation is required by the IDisposable interface pattern.
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
