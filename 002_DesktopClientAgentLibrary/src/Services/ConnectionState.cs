/*
 * Connection lifecycle: not initialized, disconnected, connected or connecting.
 */
namespace DesktopClient.Agent.Library.Services;

public enum ConnectionState
{
    NotInitialized,
    Disconnected,
    Connected,
    Connecting
}
