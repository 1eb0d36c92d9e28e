/*
 * Unsubscribe message: metadata tagged Unbscribe, and a body holding the Id of the subscription to
 * remove.
 */
using DesktopClient.Ipc.Common.Helpers;

namespace DesktopClient.Ipc.Common.Messaging;

public class UnsubscribeMetadata : Dictionary<string, object>
{
    public UnsubscribeMetadata()
    {
        this.SetMessageType(MessageType.Unbscribe);
    }
}

public class Unsubscribe
{
    public required string Id { get; init; }
    public string? MessagingClientReference { get; init; }
}
