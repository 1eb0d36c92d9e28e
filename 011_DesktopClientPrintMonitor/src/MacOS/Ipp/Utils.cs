/*
 * Maps the state word at the end of a CUPS job notification title to JobState. Any word not listed
 * here becomes Unknown.
 */
namespace DesktopClient.PrintMonitor.MacOS.Ipp;

internal static class Utils
{
    public static JobState ConvertJobStateToEnum(string state)
    {
        switch (state)
        {
            case "completed":
                return JobState.Completed;
            case "processing":
                return JobState.Processing;
            case "pending":
                return JobState.Pending;
            case "held":
                return JobState.PendingHeld;
            // Matching is exact and case-sensitive, so Job.Parse lowercases the word before
            // calling this.
            case "processing-stopped":
                return JobState.ProcessingStopped;
            case "canceled":
                return JobState.Canceled;
            case "aborted":
                return JobState.Aborted;
            default:
                return JobState.Unknown;
        }
    }
}

internal enum JobState
{
    Completed,
    Processing,
    ProcessingStopped,
    Pending,
    PendingHeld,
    Canceled,
    Aborted,
    Unknown
};
