/*
 * Reports whether the messaging client reaches the print server and, if one is configured, the
 * central server. Check asks the messaging service for status over IPC. A WebSocket
 * connection-state event logs the change and, when anyone is subscribed, runs Check and raises the
 * result. Disposing releases the event subscription.
 */
using DesktopClient.Ipc.Client;
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks.PreChecks;

internal class MessagingClientCheck : IConnectionPreCheck, IDisposable
{
  private readonly ILogger _logger;
  private readonly ITranslationProvider _translationProvider;
  /// <summary>
  /// The subscription handle is kept so Dispose can stop the event callbacks.
  /// </summary>
  private readonly IDisposable _webSocketConnectionStateChanged;
  private readonly ICallerProxy<IMessagingService> _messagingService;

  public MessagingClientCheck(ILogger<MessagingClientCheck> logger, ITranslationProvider translationProvider,
    ILocalSubscriberProxy ipcEvents, ICallerProxy<IMessagingService> messagingService)
  {
    _logger = logger;
    _translationProvider = translationProvider;
    _webSocketConnectionStateChanged = ipcEvents.Subscribe<WebSocketConnectionStateChanged>(e => { OnWebSocketClientConnectionStateChanged(e); });
    _messagingService = messagingService;
  }

  /// <summary>
  /// The event only triggers a re-check; the reported state comes from a fresh StatusInfo call, not
  /// from the event's own connection info.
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

    // Without subscribers the IPC call in Check is skipped entirely.
    if (ValidationStateChanged != null)
    {
      ValidationStateChanged(this, new ValidationStateChangedEventArgs(await Check()));
    }
  }

  public int ExecutionOrder => 3;

  public string Name => "MessagingClient";

  public event EventHandler<ValidationStateChangedEventArgs> ValidationStateChanged;

  public bool CallsAPI => false;

  public async Task<ValidationStateInfo> Check()
  {
    StatusInfo statusInfo;
    try
    {
      // Any IPC failure is logged and reported as Failed with the server-unavailable text and no
      // untranslated error.
      statusInfo = await _messagingService.CallAsync(x => x.StatusInfo());
    }
    catch (Exception e)
    {
      _logger.LogError("Checking messaging client state health check failed | Error={Message}", e.Message);
      return new ValidationStateInfo
      {
        State = ValidationState.Failed,
        TranslatedError = _translationProvider.GetTranslation("HealthCheck.ServerUnavailable")
      };
    }

    // A null CentralServerInfo counts as no central server to reach, so a connected print server
    // alone passes.
    if (statusInfo.PrintServerInfo.IsConnected && (statusInfo.CentralServerInfo == null || statusInfo.CentralServerInfo.IsConnected))
    {
      return new ValidationStateInfo { State = ValidationState.Passed };
    }

    // A connected print server with a disconnected central server yields PassedWithWarnings. A
    // disconnected print server always fails, whatever the central server state.
    if (statusInfo.PrintServerInfo.IsConnected)
    {
      _logger.LogWarning("Messaging client is not connected to central server.");
      return new ValidationStateInfo { State = ValidationState.PassedWithWarnings };
    }

    return new ValidationStateInfo
    {
      Error = "Messaging client is not connected to print server.",
      State = ValidationState.Failed,
      TranslatedError = _translationProvider.GetTranslation("HealthCheck.ServerUnavailable")
    };
  }

  /// <summary>
  /// Standard dispose pattern: the subscription is released only on the first call with disposing
  /// true, and later calls do nothing.
  /// </summary>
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

  /// <summary>
  /// Set after the first Dispose so that repeated calls are ignored.
  /// </summary>
  bool _disposedValue;

  public void Dispose()
  {
    // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
    Dispose(disposing: true);
    GC.SuppressFinalize(this);
  }
}
