namespace DesktopClient.Shared.Models.Messages.Commands;

public class KeepAliveCommand : IMessage
{
    public OpCode OpCode => OpCode.KeepAlive;

    public string RequestId { get; set; }

    public object Data { get; init; }

    /// <summary>
    /// The reply reuses the request id it was given. Data stays null.
    /// </summary>
    public KeepAliveCommand(string requestId)
    {
        RequestId = requestId;
    }
}
