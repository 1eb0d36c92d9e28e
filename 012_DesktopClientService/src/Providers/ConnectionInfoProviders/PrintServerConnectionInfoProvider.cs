/*
 * Supplies the print server's connection info by delegating to a connection source chosen by the
 * server source type that ServerConnectionProvider detects. StartAsync waits for that detection,
 * subscribes to its later changes and builds the first source; until then ConnectionInfo returns
 * null. When the detected type changes, the old source is detached and disposed and a new one is
 * resolved and initialized. Every change, whether from the current source or from a swap, is
 * raised both as the in-process ConnectionInfoChanged event and as an IPC ConnectionInfoChanged
 * message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac.Features.Indexed;
using DesktopClient.Service.Providers.ConnectionInfoProviders.PrintServerAddressSource;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using Sellerex.Async;

namespace DesktopClient.Service.Providers.ConnectionInfoProviders;

internal class PrintServerConnectionInfoProvider : IPrintServerConnectionInfoProvider, IStartableService
{
    private readonly ILogger _logger;
    /// <summary>
    /// Autofac keyed lookup: indexing with a PrintServerSourceType resolves the source registered
    /// under that key.
    /// </summary>
    private readonly IIndex<PrintServerSourceType, IConnectionServerSource> _connectionSourceInfoFactory;
    /// <summary>
    /// Replaced on every server-type change; null before StartAsync completes.
    /// </summary>
    private IConnectionServerSource _connectionServerSource;
    private readonly ILocalPublisher _ipcEvents;
    private bool _disposedValue;
    private readonly ServerConnectionProvider _serverSourceTypeProvider;

    public event EventHandler<ConnectionInfo> ConnectionInfoChanged;
    public ConnectionInfo ConnectionInfo
    {
        get
        {
            lock (_lock)
            {
                return _connectionServerSource?.ConnectionInfo;
            }
        }
    }

    private readonly object _lock = new();

    public PrintServerConnectionInfoProvider(
        ILogger<PrintServerConnectionInfoProvider> logger,
        IIndex<PrintServerSourceType, IConnectionServerSource> connectionSourceInfoFactory,
        ServerConnectionProvider serverConnectionProvider,
        ILocalPublisher ipcEvents)
    {
        _logger = logger;
        _connectionSourceInfoFactory = connectionSourceInfoFactory;
        _ipcEvents = ipcEvents;
        _serverSourceTypeProvider = serverConnectionProvider;
    }

    public async Task StartAsync(CancellationToken ct)
    {
        // Awaits the lazily detected server info, which may take several retries before the server
        // type is known.
        var serverConnectionInfo = await _serverSourceTypeProvider.ServerConnectionInfo;
        // The first source comes from the awaited value; later detections arrive only through this
        // event.
        _serverSourceTypeProvider.ServerConnectionInfoChanged += OnServerConnectionInfoChanged;
        await CreatePrintServerConnectionInfoProviderAsync(serverConnectionInfo);
    }

    public Task StopAsync(CancellationToken ct)
    {
        return Task.CompletedTask;
    }

    private async Task CreatePrintServerConnectionInfoProviderAsync(ServerConnectionInfo serverConnectionInfo)
    {
        // Create printer server info provider.
        _connectionServerSource = _connectionSourceInfoFactory[serverConnectionInfo.ServerSourceType];
        _connectionServerSource.ConnectionInfoChanged += OnPrinterServerAddressChanged;
        // Only the central-server source needs async initialization; other source types are used
        // as resolved.
        if (_connectionServerSource is CentralServerConnectionSource centralProvider)
        {
            await centralProvider.InitializeAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Runs as an async void event handler, so every failure is caught and logged here; nothing
    /// would observe an exception that escaped it.
    /// </summary>
    private async void OnServerConnectionInfoChanged(object sender, ServerConnectionInfo serverConnectionInfo)
    {
        try
        {
            _logger.LogInformation(
                "Server connection options changed. Reconfiguring... | SourceType={SourceType}",
                serverConnectionInfo.ServerSourceType);

            // Swap provider
            _connectionServerSource.ConnectionInfoChanged -= OnPrinterServerAddressChanged;
            // Detached before disposal so the old source can no longer forward changes after the
            // swap.
            _connectionServerSource.Dispose();
            await CreatePrintServerConnectionInfoProviderAsync(serverConnectionInfo).ConfigureAwait(false);

            // Announces the new source's current info directly, so listeners learn of the swap
            // even if the new source raises no change event of its own.
            RaisePrintServerConnectionInfoChanged(_connectionServerSource.ConnectionInfo);
        }
        catch (Exception e)
        {
            _logger.LogError(e,
                "Reconfiguring print server connection info failed. | SourceType={SourceType} | Error={Message}", serverConnectionInfo.ServerSourceType, e.Message);
        }
    }

    private void OnPrinterServerAddressChanged(object sender, ConnectionInfo printServerConnectionInfo)
    {
        RaisePrintServerConnectionInfoChanged(printServerConnectionInfo);
    }

    /// <summary>
    /// Notifies in-process subscribers first, then publishes the same info to other processes over
    /// the local IPC publisher.
    /// </summary>
    private void RaisePrintServerConnectionInfoChanged(ConnectionInfo printServerConnectionInfo)
    {
        ConnectionInfoChanged?.Invoke(this, printServerConnectionInfo);

        _ipcEvents.Publish(new ConnectionInfoChanged
        {
            ConnectionInfo = printServerConnectionInfo
        });
    }

    /// <summary>
    /// Only detaches this provider from both event sources; the flag makes repeated calls do
    /// nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                _serverSourceTypeProvider.ServerConnectionInfoChanged -= OnServerConnectionInfoChanged;

                if (_connectionServerSource != null)
                {
                    _connectionServerSource.ConnectionInfoChanged -= OnPrinterServerAddressChanged;
                }
            }

            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
