namespace DesktopClient.Shared.Models.Messages.Topics.JobStateChanged;

/// <summary>
/// Job details carried inside a state-change event. CancelReason is null when no reason is given.
/// </summary>
public class Job
{
    public string ExternalId { get; init; }
    public int QueueId { get; init; }
    public int QueueType { get; init; }
    public int? CancelReason { get; init; }
    public int JobFileLocation { get; init; }
    public string Submitter { get; init; }
    public string Computer { get; init; }
}
