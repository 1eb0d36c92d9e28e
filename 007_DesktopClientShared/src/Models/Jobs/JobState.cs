namespace DesktopClient.Shared.Models.Jobs;

public enum JobState
{
    Unknown,
    New,
    Spooling,
    Spooled,
    Parsed,
    Pending,
    ReadyToSendToPrintServer,
    Ready,
    Locked,
    FallbackPrinting,
    ReleaseFailed,
    DeletePending,
    ReadyToDelete
}
