using DesktopClient.Shared.Models.Messages.Filters;

namespace DesktopClient.Shared.Models.Messages.Topics.JobListChanged;

public class JobListChangedTopic : Subscribe
{
    private static readonly string Topic = "jobList.change";

    public override SubscribeData Data { get; init; } = new() { Topic = Topic };



    /// <summary>
    /// A null userId subscribes without a user filter.
    /// </summary>
    public JobListChangedTopic(int? userId) : base(Topic)
    {

        if (userId != null)
        {
            Data.Filters.Add(new EqualFilter("userId", userId));
        }
    }
}
