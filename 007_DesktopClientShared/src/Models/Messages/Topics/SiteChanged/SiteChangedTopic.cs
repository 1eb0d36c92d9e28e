namespace DesktopClient.Shared.Models.Messages.Topics.SiteChanged;

/// <summary>
/// Subscribes to "site.changed" with no filters.
/// </summary>
public class SiteChangedTopic : Subscribe
{
    private static readonly string Topic = "site.changed";

    public SiteChangedTopic() : base(Topic)
    {
    }
}
