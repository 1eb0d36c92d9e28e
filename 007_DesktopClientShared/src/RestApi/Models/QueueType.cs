namespace DesktopClient.Shared.RestApi.Models;

public enum QueueType
{
    PullPrint,
    Direct,
    JobSpooler
}
