namespace DesktopClient.Shared.Models;

public enum WebSocketClientReference
{
    PrintServer,
    CentralServer
}
