namespace DesktopClient.Shared.Models;

public enum HostedServiceState
{
    Unknown,
    Initializing,
    DetectingServerType,
    WaitingForConfiguration,
    Connecting,
    StartPending,
    Starting,
    Started,
    Running,
    ContinuePending,
    StopPending,
    Stopping,
    Stopped
}
