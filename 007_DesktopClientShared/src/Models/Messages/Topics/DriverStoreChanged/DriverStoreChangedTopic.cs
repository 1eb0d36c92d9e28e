using DesktopClient.Shared.Models.Messages.Filters;

namespace DesktopClient.Shared.Models.Messages.Topics.DriverStoreChanged;

public class DriverStoreChangedTopic : Subscribe
{
    private static readonly string Topic = "driverStore.changed";

    /// <summary>
    /// Subscribes to "driverStore.changed" with no filters.
    /// </summary>
    public DriverStoreChangedTopic() : base(Topic)
    {
    }
}
