
namespace DesktopClient.Shared.Models.Messages.Topics;

/// <summary>
/// Subscribes to "mdc.configuration.changed" with no filters.
/// </summary>
public class DesktopClientConfigurationChanged : Subscribe
{
    private static readonly string Topic = "mdc.configuration.changed";
    public DesktopClientConfigurationChanged() : base(Topic)
    {
    }
}
