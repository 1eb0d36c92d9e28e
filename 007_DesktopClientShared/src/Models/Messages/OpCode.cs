namespace DesktopClient.Shared.Models.Messages;

/// <summary>
/// Sent as its number in the "opcode" field.
/// </summary>
public enum OpCode
{
    Hello = 1,
    Subscribe = 2,
    Unsubscribe = 3,
    Message = 4,
    Cmd = 5,
    Result = 6,
    Error = 7,
    KeepAlive = 8
}
