/*
 * Message carries a payload tagged with its SubscriptionId, and its OpCode is fixed to Message.
 */
namespace DesktopClient.Shared.Models.Messages;

public class MessageData
{
    public int Id { get; init; }
    /// <summary>
    /// default! only silences the compiler, so Topic stays null unless it is set.
    /// </summary>
    public string Topic { get; init; } = default!;
    public int SubscriptionId { get; init; }
    public object? Params { get; init; }
}

public class Message : IMessage
{
    public OpCode OpCode => OpCode.Message;

    public string? RequestId { get; set; }

    public object? Data { get; init; } = default!;

    public int SubscriptionId { get; init; }
}
