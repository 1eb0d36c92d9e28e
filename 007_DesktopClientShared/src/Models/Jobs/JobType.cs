namespace DesktopClient.Shared.Models.Jobs;

public enum JobType
{
    ProcessingNotStarted,
    Client
}
