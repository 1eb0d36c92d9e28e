namespace DesktopClient.Shared.Configuration;

public interface IServerConnectionMonitor
{
    event EventHandler ServerWentOffline;

    Task WaitForConnectedAsync(CancellationToken ct = default);
}
