namespace DesktopClient.Shared.Services.JobAuthenticationService;

public enum Result
{
    Ok,
    UserRefusedJobs,
    AccessDenied,
    OfflineQueue,
    /// <summary>
    /// Kept apart from the refusals (UserRefusedJobs, AccessDenied, OfflineQueue) because the failure
    /// lies with the server, not with the job.
    /// </summary>
    ServerOffline
}
