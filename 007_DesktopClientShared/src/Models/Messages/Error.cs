/*
 * Error message with a fixed Error OpCode and a required ResultData payload.
 */
namespace DesktopClient.Shared.Models.Messages;

public class Error : IMessage
{
    public OpCode OpCode => OpCode.Error;

    public string? RequestId { get; set; }

    public required ResultData Data { get; init; }
}
