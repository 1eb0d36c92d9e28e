namespace DesktopClient.Shared.RestApi.Models;

public enum QueueState
{
    Offline,
    Online
}
