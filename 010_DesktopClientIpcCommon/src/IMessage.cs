/*
 * Message contract whose metadata carries the MessageType defined below.
 */
namespace DesktopClient.Ipc.Common;

public interface IMessage
{
    Dictionary<string, object> Metadata { get; }
}

public enum MessageType
{
    Request = 0,
    Response,
    Subscribe,
	Unbscribe,
    Publish
}
