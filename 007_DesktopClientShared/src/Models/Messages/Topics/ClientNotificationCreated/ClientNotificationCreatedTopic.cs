using DesktopClient.Shared.Models.Messages.Filters;

namespace DesktopClient.Shared.Models.Messages.Topics.ClientNotificationCreated;

public class ClientNotificationCreatedTopic : Subscribe
{
    private static readonly string Topic = "client.notification.created";

    /// <summary>
    /// Subscribes with no filters, so every notification on the topic is received.
    /// </summary>
    public ClientNotificationCreatedTopic() : base(Topic)
    {
    }
  

    /// <summary>
    /// Null arguments are skipped. Passing both nulls gives the same subscription as the
    /// parameterless constructor.
    /// </summary>
    public ClientNotificationCreatedTopic(string hostname,string submitter) : base(Topic)
    {
        if (submitter != null)
        {
            Data.Filters.Add(new IEqualFilter("submitter", submitter));
        }

        if (hostname != null)
        {
            Data.Filters.Add(new IEqualFilter("hostname", hostname));
        }

    }

    /// <summary>
    /// Filters on the "userName" field with "iequals". A null name adds no filter.
    /// </summary>
    public ClientNotificationCreatedTopic(string userName) : base(Topic)
    {
        if (userName != null)
        {
            Data.Filters.Add(new IEqualFilter("userName", userName));
        }
    }
}
