namespace DesktopClient.Shared.RestApi.Models.Jobs;

/// <summary>
/// State of a job on the server.
/// </summary>
public enum JobState
{
    Ready,
    Paused,
    HELD,
    Canceled,
    Deleted
}
