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
    Running,
    ContinuePending,
    StopPending,
    Stopping,
    Stopped
}
