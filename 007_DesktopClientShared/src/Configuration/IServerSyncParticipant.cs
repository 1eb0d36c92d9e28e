namespace DesktopClient.Shared.Configuration;

/// <summary>
/// A part that refreshes its data from the server when ServerSyncCoordinator tells it to.
/// </summary>
public interface IServerSyncParticipant
{
    event EventHandler<NeedsServerSyncEventArgs> SynchronizationRequested;

    Task HandleServerSynchronizationAsync(HandleServerSynchronizationParams handleServerSynchronizationParams, CancellationToken ct);
}

public class HandleServerSynchronizationParams
{
    public HandleServerSynchronizationParams(bool serverAddressChanged)
    {
        ServerAddressChanged = serverAddressChanged;
    }

    /// <summary>
    /// True when the sync runs because the print server address changed.
    /// </summary>
    public bool ServerAddressChanged { get; }
}
