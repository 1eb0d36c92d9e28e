/*
 * Coordinates the print-server and central-server WebSocket clients. StartAsync always starts the
 * print-server client, while the central-server client runs only while the server connection info
 * reports IsCentral. Certificate-change watchers restart the matching client, and connection info
 * changes start or stop the central client. Event handlers are attached in StartAsync and detached
 * in Dispose, and the watchers are initialized only after the print client has started.
 */
using DesktopClient.Service.Providers;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Nito.Disposables;
using Polly;
using System;
using System.Threading;
using System.Threading.Tasks;
using Sellerex.Async;

namespace DesktopClient.Service.Messaging.Client
{

    internal class WebSocketClientsManager : IDisposable, IMessagingService, IStartableService
    {
        private readonly ILogger _logger;
        private readonly IPrintServerWebSocketClient _printServerWebSocketClient;
        private readonly ICentralServerWebSocketClient _centralServerWebSocketClient;
        private readonly CertificateChangedWatcher<IPrintServerMessagingClient> _printServerCertificateChangedWatcher;
        private readonly CertificateChangedWatcher<ICentralServerMessagingClient> _centralServerCertificateChangedWatcher;
        private readonly ServerConnectionProvider _serverSourceTypeProvider;
        private bool _disposedValue;

        public WebSocketClientsManager(
            ILogger<WebSocketClientsManager> logger,
            IPrintServerWebSocketClient printServerWebSocketClient,
            ICentralServerWebSocketClient centralServerWebSocketClient,
            CertificateChangedWatcher<IPrintServerMessagingClient> printServerCertificateChangedWatcher,
            CertificateChangedWatcher<ICentralServerMessagingClient> centralServerCertificateChangedWatcher,
            ServerConnectionProvider serverSourceTypeProvider)
        {
            _logger = logger;
            _printServerWebSocketClient = printServerWebSocketClient;
            _centralServerWebSocketClient = centralServerWebSocketClient;
            _printServerCertificateChangedWatcher = printServerCertificateChangedWatcher;
            _centralServerCertificateChangedWatcher = centralServerCertificateChangedWatcher;
            _serverSourceTypeProvider = serverSourceTypeProvider;
        }

        public async Task StartAsync(CancellationToken ct)
        {
            // Handlers are attached before the watchers are initialized, so a change raised during
            // initialization is handled.
            _printServerCertificateChangedWatcher.CertificateChanged += OnPrintServerCertificateChanged;
            _centralServerCertificateChangedWatcher.CertificateChanged += OnCentralServerCertificateChanged;
            _serverSourceTypeProvider.ServerConnectionInfoChanged += OnServerConnectionInfoChanged;
            
            await _printServerWebSocketClient.StartAsync();
            _printServerCertificateChangedWatcher.Initialize();
            _centralServerCertificateChangedWatcher.Initialize();

            // The central client is started here only in central mode. Otherwise
            // OnServerConnectionInfoChanged starts it if the mode later switches to central.
            if ((await _serverSourceTypeProvider.ServerConnectionInfo).IsCentral)
            {
                await _centralServerWebSocketClient.StartAsync();
            }
        }

        public async Task StopAsync(CancellationToken ct)
        {
            // Both clients are stopped, including a central client that may never have started.
            // WebSocketClient.StopAsync returns at once when the client is already stopped.
            await _printServerWebSocketClient.StopAsync(ct);
            await _centralServerWebSocketClient.StopAsync(ct);
        }

        /// <summary>
        /// This is an async void handler, so every exception is caught and logged. A certificate
        /// change is ignored outside central mode.
        /// </summary>
        private async void OnCentralServerCertificateChanged(object? sender, EventArgs e)
        {
            try
            {
                if ((await _serverSourceTypeProvider.ServerConnectionInfo).IsCentral)
                {
                    _logger.LogInformation("Central server certificate changed restarting WebSocket client...");
                    await _centralServerWebSocketClient.RestartAsync(CancellationToken.None);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Restarting central server WebSocket client after certificate change failed. | Error={Message}", ex.Message);
            }

        }
        private void OnPrintServerCertificateChanged(object? sender, EventArgs e)
        {
            _logger.LogInformation("Print server certificate changed restarting WebSocket client...");
            // The restart runs on the thread pool, so raising the watcher's event does not wait
            // for the stop and start cycle.
            _ = Task.Run(() => _printServerWebSocketClient.RestartAsync(CancellationToken.None));
        }

        /// <summary>
        /// A switch to central mode starts the central client if it is not connected. A switch away
        /// from central stops it, which does nothing when it is already stopped.
        /// </summary>
        private async void OnServerConnectionInfoChanged(object? sender, ServerConnectionInfo serverConnectionInfo)
        {
            try
            {
                if (serverConnectionInfo.IsCentral)
                {
                    if (!_centralServerWebSocketClient.IsConnected)
                    {
                        await _centralServerWebSocketClient.StartAsync();
                    }
                }
                else
                {
                    await _centralServerWebSocketClient.StopAsync(CancellationToken.None);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Reconfiguring central server WebSocket client after connection info change failed. | Error={Message}", ex.Message);
            }

        }

        /// <summary>
        /// CentralServerInfo is null outside central mode, so a print-server-only setup reports
        /// just PrintServerInfo.
        /// </summary>
        public async Task<StatusInfo> StatusInfo()
        {
            return new StatusInfo
            {
                PrintServerInfo = _printServerWebSocketClient.ConnectionStateInfo(),
                CentralServerInfo = (await _serverSourceTypeProvider.ServerConnectionInfo).IsCentral ? _centralServerWebSocketClient.ConnectionStateInfo() : null
            };
        }

        /// <summary>
        /// The forced reconnect skips the backoff wait on each active client. A client that is
        /// already connected ignores the call.
        /// </summary>
        public async Task ForceReconnect()
        {
            if ((await _serverSourceTypeProvider.ServerConnectionInfo).IsCentral)
            {
                _centralServerWebSocketClient.ForceReconnect();
            }
            _printServerWebSocketClient.ForceReconnect();
        }

        /// <summary>
        /// Dispose only detaches the event handlers. The clients themselves are not stopped here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _printServerCertificateChangedWatcher.CertificateChanged -= OnPrintServerCertificateChanged;
                    _centralServerCertificateChangedWatcher.CertificateChanged -= OnCentralServerCertificateChanged;
                    _serverSourceTypeProvider.ServerConnectionInfoChanged -= OnServerConnectionInfoChanged;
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
}
