namespace DesktopClient.Shared.Services.JobAuthenticationService;

public enum Result
{
    Authenticated,
    Discard,
    DiscardUnknownQueue,
    DiscardQueueOffline,
    /// <summary>
    /// Kept apart from the discard values because the failure lies with the server, not with the
    /// job.
    /// </summary>
    ServerOffline
}
