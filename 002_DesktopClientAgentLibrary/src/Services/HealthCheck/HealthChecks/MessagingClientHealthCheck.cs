/*
 * Reports the health of the messaging client by asking the messaging service over IPC for its
 * status. A check runs on demand through Check, and also whenever a WebSocket connection-state
 * event arrives over IPC; in that case the change is logged and the new result is raised through
 * HealthCheckInfoChanged. Disposing unsubscribes from those events.
 */
using System;
using System.Threading.Tasks;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.Services.HealthCheck.HealthChecks
{
    internal class MessagingClientHealthCheck : IHealthCheck, IDisposable
    {
        private readonly ILogger _logger;
        private readonly ITranslationProvider _translationProvider;
        private readonly IDisposable _webSocketConnectionStateChanged;
        private readonly ICallerProxy<IMessagingService> _messagingService;
        private bool _disposedValue;

        public string Name => "MessagingClient";

        public event EventHandler<HealthStateChangedEventArgs>? HealthCheckInfoChanged;

        public MessagingClientHealthCheck(
            ILogger<MessagingClientHealthCheck> logger,
            ITranslationProvider translationProvider,
            Ipc.Client.Messaging.ILocalSubscriberProxy ipcEvents,
            ICallerProxy<IMessagingService> messagingService)
        {
            _logger = logger;
            _translationProvider = translationProvider;

            // The subscription handle is kept so that Dispose can stop event delivery.
            _webSocketConnectionStateChanged = ipcEvents.Subscribe<WebSocketConnectionStateChanged>(e => OnWebSocketClientConnectionStateChanged(e));
            _messagingService = messagingService;
        }

        /// <summary>
        /// Declared async void because the subscription callback cannot await. The event carries
        /// the result of a new Check, not data taken from the incoming event.
        /// </summary>
        private async void OnWebSocketClientConnectionStateChanged(WebSocketConnectionStateChanged e)
        {
            if (e.ConnectionStateInfo.IsConnected)
            {
                _logger.LogInformation("WebSocket client connected. | Reference={Reference}", e.WebSocketClientReference);
            }
            else
            {
                _logger.LogWarning("WebSocket client disconnected. | Reference={Reference}", e.WebSocketClientReference);
            }

            HealthCheckInfoChanged?.Invoke(this, new HealthStateChangedEventArgs { State = await Check() });
        }

        public async Task<HealthCheckInfo> Check()
        {
            StatusInfo statusInfo;

            try
            {
                // Any exception from the IPC call becomes an Error state with the
                // server-unavailable message instead of propagating.
                statusInfo = await _messagingService.CallAsync(x => x.StatusInfo());
            }
            catch (Exception ex)
            {
                _logger.LogError("Checking messaging client state health check failed | Error={Message}", ex.Message);

                return new HealthCheckInfo
                {
                    HealthCheckState = HealthState.Error,
                    TranslatedError = _translationProvider.GetTranslation("HealthCheck.ServerUnavailable")
                };
            }

            // Healthy requires the print server link. The central server counts only when its info
            // is present, so a null CentralServerInfo with a connected print server is Healthy.
            if (statusInfo.PrintServerInfo.IsConnected && (statusInfo.CentralServerInfo is null || statusInfo.CentralServerInfo.IsConnected))
            {
                return new HealthCheckInfo
                {
                    HealthCheckState = HealthState.Healthy,
                };
            }

            // A disconnected print server is an Error whatever the central server state.
            if (!statusInfo.PrintServerInfo.IsConnected)
            {
                _logger.LogError("Messaging client is not connected to print server.");

                return new HealthCheckInfo
                {
                    HealthCheckState = HealthState.Error,
                    TranslatedError = _translationProvider.GetTranslation("HealthCheck.ServerUnavailable")
                };
            }

            // Reached only when the print server is connected and the central server is reported
            // but disconnected, which gives a warning rather than an error.
            _logger.LogWarning("Messaging client is not connected to central server.");

            return new HealthCheckInfo
            {
                HealthCheckState = HealthState.HealthyWithWarnings
            };
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _webSocketConnectionStateChanged?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
