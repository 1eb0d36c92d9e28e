/*
 * Represents one connected pipe client by its connection Guid and user name. It re-raises the
 * server's ClientDisconnected as its own Disconnected only when the Guid matches. SendAsync
 * forwards to the server with that Guid.
 */
using DesktopClient.Ipc.Common.Services;

namespace DesktopClient.Ipc.Server.NamedPipes;

internal class Client : IClient
{
    private readonly NamedPipeServer _server;

    public event EventHandler? Disconnected;

    public Guid Guid { get; }
    public string UserName { get; }

    public Client(Guid guid, NamedPipeServer server, string userName)
    {
        Guid = guid;
        _server = server;
        UserName = userName;

        server.ClientDisconnected += (sender, e) =>
        {
            if (e == Guid)
            {
                Disconnected?.Invoke(this, EventArgs.Empty);
            }
        };
    }

    public Task SendAsync(
        string message,
        Dictionary<string, object> metadata,
        CancellationToken cancellationToken = default)
    {
        return _server.SendAsync(Guid, message, metadata, cancellationToken);
    }
}
