/*
 * Tracks whether the print server is reachable by merging IPC connect and disconnect notifications
 * with print server WebSocket state events into one AsyncManualResetEvent. The event is set while
 * the server is known to be connected, and WaitForConnectedAsync lets callers wait for that.
 * ServerWentOffline is raised only when the event was set just before an offline signal, so it
 * marks a loss of a connection that existed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Ipc.Client;
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.Services;
using Nito.AsyncEx;

namespace DesktopClient.Agent.Library.Providers;

internal sealed class ServerConnectionMonitor : IServerConnectionMonitor
{
    private readonly ICallerProxy<IMessagingService> _messagingService;
    private readonly IpcClient _ipcClient;
    private readonly IDisposable _webSocketConnectionStateChanged;

    /// <summary>
    /// While set, every waiter is released at once and new waits complete immediately, until Reset
    /// is called.
    /// </summary>
    private readonly AsyncManualResetEvent _connectionEstablishedEvent = new();

    public event EventHandler ServerWentOffline;

    public ServerConnectionMonitor(
        ICallerProxy<IMessagingService> messagingService,
        ILocalSubscriberProxy ipcEvents,
        IpcClient ipcClient)
    {
        _webSocketConnectionStateChanged = ipcEvents.Subscribe<WebSocketConnectionStateChanged>((e) => OnWebSocketClientConnectionStateChanged(e));
        _messagingService = messagingService;
        _ipcClient = ipcClient;

        _ipcClient.ClientConnected += OnIpcConnected;
        _ipcClient.ClientDisconnected += OnIpcDisconnected;
    }

    private void OnIpcDisconnected(object sender, EventArgs e)
    {
        // The state is read before Reset so the offline event fires only for a change from
        // connected to disconnected.
        var alreadyConnected = _connectionEstablishedEvent.IsSet;
        _connectionEstablishedEvent.Reset();

        if (alreadyConnected)
        {
            ServerWentOffline?.Invoke(this, EventArgs.Empty);
        }
    }

    private async void OnIpcConnected(object sender, EventArgs e)
    {
        // Captured before the status call because that call may set or reset the event.
        var wasConnected = _connectionEstablishedEvent.IsSet;

        var online = false;
        try
        {
            var status = await _messagingService.CallAsync(proxy => proxy.StatusInfo());
            var serverConnectionInfo = status.PrintServerInfo;
            // Only ConnectionStateInfo.State.Connected counts as online; every other state is
            // treated as offline.
            online = serverConnectionInfo.ConnectionState == ConnectionStateInfo.State.Connected;

            // Sets the event only when the status call reports the server as connected, and
            // clears it otherwise.
            if (online)
            {
                _connectionEstablishedEvent.Set();
            }
            else
            {
                _connectionEstablishedEvent.Reset();
            }

        }
        catch
        {
            // ipc is most likely not yet ready
        }

        // If the status call threw, online stays false and the event keeps its state, but a
        // previously connected state still raises ServerWentOffline. With bool operands, & gives
        // the same result as && but evaluates both sides.
        if (!online & wasConnected)
        {
            ServerWentOffline?.Invoke(this, EventArgs.Empty);
        }
    }

    private void OnWebSocketClientConnectionStateChanged(WebSocketConnectionStateChanged e)
    {
        // Only the print server socket affects the connection state. Any other socket is ignored.
        if (e.WebSocketClientReference != WebSocketClientReference.PrintServer)
            return;

        var alreadyConnected = _connectionEstablishedEvent.IsSet;
        if (e.ConnectionStateInfo.IsConnected)
        {
            _connectionEstablishedEvent.Set();
        }
        else if (!e.ConnectionStateInfo.IsConnected)
        {
            _connectionEstablishedEvent.Reset();
            if (alreadyConnected)
            {
                ServerWentOffline?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Completes at once if the event is already set; otherwise waits for a Set or for ct to be
    /// cancelled.
    /// </summary>
    public Task WaitForConnectedAsync(CancellationToken ct = default)
    {
        return _connectionEstablishedEvent.WaitAsync(ct);
    }

    /// <summary>
    /// Removes the WebSocket subscription and both IPC handlers so no further state changes reach
    /// this instance.
    /// </summary>
    public void Dispose()
    {
        _webSocketConnectionStateChanged.Dispose();

        _ipcClient.ClientConnected -= OnIpcConnected;
        _ipcClient.ClientDisconnected -= OnIpcDisconnected;
    }
}
