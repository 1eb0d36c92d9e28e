/*
 * Flags for paused-job handling at logout and for caching accounts and projects.
 */
namespace DesktopClient.Agent.Library.SessionManagment;

public class UserSessionOptions
{
    public bool DeletePausedJobsOnLogout { get; set; }
    public bool AutoLogoutAfterProcessingPausedJobs { get; set; }
    public bool CacheAccountsAndProjects { get; set; }
}
