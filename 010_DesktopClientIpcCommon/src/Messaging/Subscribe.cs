/*
 * Subscribe message: metadata tagged Subscribe, and a body that names the event type and event
 * data type, with a Uuid identifying the subscription.
 */
using DesktopClient.Ipc.Common.Helpers;

namespace DesktopClient.Ipc.Common.Messaging;

public class SubscribeMetadata : Dictionary<string, object>
{
    public SubscribeMetadata()
    {
        this.SetMessageType(MessageType.Subscribe);
    }
}

public class Subscribe
{
    public required Type EventType { get; init; }
    public Type? MessagingClientType { get; init; }
    public object? EventData { get; init; }
    public required Type EventDataType { get; init; }    
    public required string Uuid { get; init; }
}
