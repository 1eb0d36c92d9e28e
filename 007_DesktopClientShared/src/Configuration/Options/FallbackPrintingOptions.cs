using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.DesktopClientConfiguration;

namespace DesktopClient.Shared.Configuration.Options;

/// <summary>
/// Bound from the "FallbackPrinting" section; the printers come from the secure storage.
/// </summary>
public class FallbackPrintingOptions
{
    public bool Enabled { get; set; }
    public Printer[]? Printers { get; set; }
    public ReleaseConditions ReleaseConditions { get; set; }
    public DevicePort? DevicePort { get; set; }
}
