using System.Drawing;

namespace DesktopClient.Shared.Configuration.Options;

/// <summary>
/// Product identity, bound from the "General" section (oem.ini, appsettings.json).
/// </summary>
public class AppOptions
{
    public string AppName { get; set; } = string.Empty;
    public string Brand { get; set; } = string.Empty;
    public string BrandedAppName { get; set; } = string.Empty;
    public string SoftwareId { get; set; } = string.Empty;
    public Version Version { get; set; } = new(1, 0, 0);
    public string FriendlyVersionName { get; set; } = string.Empty;
    public Version ServerMinimumVersion { get; set; } = new(0, 0);
    public string CopyRight { get; set; } = string.Empty;
    public Color DefaultBrandColor { get; set; }
}
