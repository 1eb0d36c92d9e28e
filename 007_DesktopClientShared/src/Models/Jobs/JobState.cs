namespace DesktopClient.Shared.Models.Jobs;

public enum JobState
{
    Unknown,
    Pending,
    ReadyToSendToPrintServer,
    Ready,
    Locked,
    FallbackPrinting,
    DeletePending
}
