namespace DesktopClient.Shared.Models.Messages.Topics.SiteChanged;

public enum SiteSettingsSection
{
    General,
    Network,
    Licenses,
    Replications
}
