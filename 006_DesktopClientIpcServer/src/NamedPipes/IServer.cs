/*
 * A message-receiving server that raises events when clients connect or disconnect, can be started
 * and stopped, and sends a message with metadata to one client chosen by its Guid.
 */
using DesktopClient.Ipc.Common;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Ipc.Server.NamedPipes
{
    public interface IServer : DesktopClient.Ipc.Common.Services.IMessageReceiver
    {
        event EventHandler<IClient>? ClientConnected;
        event EventHandler<Guid>? ClientDisconnected;
        Task StartAsync();
        Task StopAsync();
        Task SendAsync(Guid clientGuid, string message, Dictionary<string, object?> metadata, CancellationToken ct = default);
    }
}
