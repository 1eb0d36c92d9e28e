/*
 * Request metadata whose requestId is the name of the caller's response pipe, marked as a request
 * so the receiving side treats the message as a service call.
 */
using DesktopClient.Ipc.Common.Helpers;

namespace DesktopClient.Ipc.Common.Services;

public class CallMetadata : Dictionary<string, object>
{
    public CallMetadata(string requestId)
    {
        Add("requestId", requestId);
        MetadataHelper.SetMessageType(this, MessageType.Request);
    }
}
