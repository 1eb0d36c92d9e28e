using DesktopClient.Shared.Services;

namespace DesktopClient.Shared.Models.IpcEvents;

/// <summary>
/// Pairs a connection state with the WebSocket client it belongs to.
/// </summary>
public class WebSocketConnectionStateChanged
{
    public ConnectionStateInfo ConnectionStateInfo { get; }
    public WebSocketClientReference WebSocketClientReference { get; }

    public WebSocketConnectionStateChanged(ConnectionStateInfo connectionStateInfo, WebSocketClientReference webSocketClientReference)
    {
        ConnectionStateInfo = connectionStateInfo;
        WebSocketClientReference = webSocketClientReference;
    }
}
