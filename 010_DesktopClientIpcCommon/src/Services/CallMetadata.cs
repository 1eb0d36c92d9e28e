using DesktopClient.Ipc.Common.Helpers;

namespace DesktopClient.Ipc.Common.Services;

public class CallMetadata : Dictionary<string, object>
{
    public CallMetadata(string reuqestId)
    {
        Add("requestId", reuqestId);
        MetadataHelper.SetMessageType(this, MessageType.Request);
    }
}
