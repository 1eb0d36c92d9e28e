namespace DesktopClient.Shared.Models.Messages.Topics;

/// <summary>
/// Subscribes to "settings.change" with no filters.
/// </summary>
public class SettingsChangedTopic : Subscribe
{
    private static readonly string Topic = "settings.change";

    public SettingsChangedTopic() : base(Topic)
    {
    }
}
