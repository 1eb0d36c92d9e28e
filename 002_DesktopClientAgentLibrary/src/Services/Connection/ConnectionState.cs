/*
 * Connection states with explicit values; Disconnected is 0, the default.
 */
namespace DesktopClient.Agent.Library.Services.Connection;

public enum ConnectionState
{
    Disconnected = 0,
    Connected = 1,
    Connecting = 2
}
