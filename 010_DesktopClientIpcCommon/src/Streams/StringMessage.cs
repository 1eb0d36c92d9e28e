/*
 * Message whose body is a decoded string, together with its metadata.
 */
namespace DesktopClient.Ipc.Common.Streams;

public class StringMessage : IMessage
{
    public string Message { get; set; }
    public Dictionary<string, object> Metadata { get; set; }
}
