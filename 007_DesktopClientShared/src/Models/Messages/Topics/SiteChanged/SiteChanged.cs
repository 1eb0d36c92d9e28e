namespace DesktopClient.Shared.Models.Messages.Topics.SiteChanged;

/// <summary>
/// Payload of "site.changed". Changed lists the settings sections that were altered.
/// </summary>
public class SiteChanged
{
    public SiteSettingsSection[] Changed { get; init; }
    public string SiteUuid { get; init; }
}
