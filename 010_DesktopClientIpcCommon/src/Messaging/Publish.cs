/*
 * Publish message: metadata tagged Publish, plus a payload string addressed to a subscription id.
 */
using DesktopClient.Ipc.Common.Helpers;

namespace DesktopClient.Ipc.Common.Messaging;

public class PublishMetadata : Dictionary<string, object>
{
    public PublishMetadata()
    {
        this.SetMessageType(MessageType.Publish);
    }
}

public class Publish
{
    public required string SubscriptionId { get; init; }
    public required string Payload { get; init; }
}
