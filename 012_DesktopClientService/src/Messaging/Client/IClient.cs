/*
 * Contract for the service's message connection: start, stop and restart it, send messages, force
 * a reconnect, query or await the connection state, and get notified of connect, disconnect and
 * incoming messages, plus a stopping event with an async handler type.
 */
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.Messages;
using DesktopClient.Shared.Services;
using Sellerex.Async;

namespace DesktopClient.Service.Messaging.Client
{
    internal interface IClient
    {
        bool IsConnected { get; }

        WebSocketClientReference Reference { get; }

        event EventHandler ClientConnected;

        event EventHandler ClientDisconnected;

        event EventHandler<IMessage> MessageReceived;

        event AsyncEventHandler ClientStopping;

        Task StartAsync();

        Task StopAsync(CancellationToken ct);

        Task RestartAsync(CancellationToken ct);

        Task SendAsync(IMessage message, CancellationToken ct = default);

        void ForceReconnect();

        ConnectionStateInfo ConnectionStateInfo();

        Task WaitForConnectedState(CancellationToken ct);
    }
}
