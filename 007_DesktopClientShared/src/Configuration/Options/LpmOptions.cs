using DesktopClient.Shared.Models;

namespace DesktopClient.Shared.Configuration.Options;

/// <summary>
/// Agent side local print monitoring settings, bound from the "Lpm" section.
/// </summary>
public class LpmOptions
{
    public ReleaseConditions AccountingMode { get; set; }
}
