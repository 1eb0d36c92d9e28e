namespace DesktopClient.Shared.Models.Messages.Topics;

/// <summary>
/// Topic name is PascalCase, unlike the dotted names elsewhere, and is sent exactly as written.
/// </summary>
public class SiteStatusRequestTopic : Subscribe
{
    private static readonly string Topic = "SiteStatusRequest";

    public SiteStatusRequestTopic() : base(Topic)
    {
    }
}
