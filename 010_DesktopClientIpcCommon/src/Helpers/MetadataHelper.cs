/*
 * Writes and reads the message kind under the "messageType" key of a metadata dictionary.
 */
namespace DesktopClient.Ipc.Common.Helpers;

public static class MetadataHelper
{
    public static MessageType ExtractMessageType(Dictionary<string, object> metadata)
    {
        var rawMessageType = metadata["messageType"];

        // Convert.ToInt32 accepts the enum itself or a boxed integer. A missing key throws.
        return (MessageType)Convert.ToInt32(rawMessageType);
    }

    public static void SetMessageType(this Dictionary<string, object> metadata, MessageType messageType)
    {
        metadata["messageType"] = messageType;
    }
}
