using DesktopClient.Shared.Models.Messages.Filters;
using DesktopClient.Shared.RestApi.Models.Jobs;

namespace DesktopClient.Shared.Models.Messages.Topics.JobStateChanged;

public class JobStateChangedTopic : Subscribe
{
    private static readonly string Topic = "job.stateChange";

    /// <summary>
    /// Data is overridden so that Filters exists before the constructor body adds to it.
    /// </summary>
    public override SubscribeData Data { get; init; } = new() { Topic = Topic };

    /// <summary>
    /// Each non-null argument adds one filter, and all filters apply together. With no arguments,
    /// every state change is received.
    /// </summary>
    public JobStateChangedTopic(int? jobId = null,
        int? ownerId = null,
        JobState? oldState = null,
        JobState? newState = null,
        string computer = null,
        string submitter = null) : base(Topic)
    {
        if (jobId != null)
        {
            Data.Filters.Add(new EqualFilter("jobId", jobId));
        }

        if (ownerId != null)
        {
            Data.Filters.Add(new EqualFilter("ownerId", ownerId));
        }

        if (oldState != null)
        {
            Data.Filters.Add(new EqualFilter("oldState", oldState));
        }

        if (newState != null)
        {
            // The server field is "state", matching the JSON name of NewState.
            Data.Filters.Add(new EqualFilter("state", newState));
        }

        // Computer and submitter are matched with "iequals", not "=", and use the nested "job."
        // paths.
        if (computer != null)
        {
            Data.Filters.Add(new IEqualFilter("job.computer", computer));
        }

        if (submitter != null)
        {
            Data.Filters.Add(new IEqualFilter("job.submitter", submitter));
        }
    }
}
