using DesktopClient.Ipc.Common.Services;

namespace DesktopClient.Ipc.Server.NamedPipes;

/// <summary>
/// A handle to one connection. Sends are routed through the pipe server by this Guid.
/// </summary>
internal class Client : IClient
{
    private readonly NamedPipeServer _pipe;

    public event EventHandler? Disconnected;

    public Guid Guid { get; }
    public string UserName { get; }

    public Client(Guid guid, NamedPipeServer pipe, string userName)
    {
        Guid = guid;
        _pipe = pipe;
        UserName = userName;

        pipe.ClientDisconnected += (sender, e) =>
        {
            Disconnected?.Invoke(this, EventArgs.Empty);
        };
    }

    /// <summary>
    /// Throws KeyNotFoundException once the connection has been removed from the server.
    /// </summary>
    public Task SendAsync(
        string message,
        Dictionary<string, object> metadata,
        CancellationToken cancellationToken = default)
    {
        return _pipe.SendAsync(Guid, message, metadata, cancellationToken);
    }
}
