
namespace DesktopClient.Shared.Models.Messages.Topics;

/// <summary>
/// Subscribes to "mdc.printerProvisioning.changed" with no filters.
/// </summary>
public class PrinterProvisioningChangedTopic : Subscribe
{
    private static readonly string Topic = "mdc.printerProvisioning.changed";

    public PrinterProvisioningChangedTopic() : base(Topic)
    {
    }
}
