/*
 * Message whose body is a stream for the receiver to read, together with its metadata.
 */
namespace DesktopClient.Ipc.Common.Streams;

public class StreamMessage : IMessage
{
    public System.IO.Stream Stream { get; set; }
    public Dictionary<string, object> Metadata { get; set; }
}
