using DesktopClient.Shared.Configuration;

namespace DesktopClient.Shared.Models.IpcEvents;

/// <summary>
/// Carries new connection details together with the client reference they belong to.
/// </summary>
public class ConnectionInfoChanged
{
    public ConnectionInfo ConnectionInfo { get; init; }
    public WebSocketClientReference Reference { get; init; }
}
