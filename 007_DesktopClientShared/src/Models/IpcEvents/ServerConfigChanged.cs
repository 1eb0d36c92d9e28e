using System;
using DesktopClient.Shared.RestApi.Models.ServerConfig;

namespace DesktopClient.Shared.Models.IpcEvents;

/// <summary>
/// All change flags dereference both configs and their sections, so neither config nor any section
/// may be null.
/// </summary>
public class ServerConfigChanged
{
    public ServerConfig OldConfig { get; }
    public ServerConfig ServerConfig { get; }

    public ServerConfigChanged(ServerConfig oldConfig, ServerConfig serverConfig)
    {
        ServerConfig = serverConfig;
        OldConfig = oldConfig;
    }

    /// <summary>
    /// True when credit or quota settings differ.
    /// </summary>
    public bool CreditQuotaSettingsChanged => !OldConfig.Credit.Equals(ServerConfig.Credit)
                                              || !OldConfig.Quota.Equals(ServerConfig.Quota);
    public bool ProjectsChanged => !OldConfig.Projects.Equals(ServerConfig.Projects);
    public bool PersonalizationChanged => !OldConfig.DesktopClient.Equals(ServerConfig.DesktopClient);
    public bool LocaleChanged => !OldConfig.Locale.Equals(ServerConfig.Locale);
    /// <summary>
    /// Logo URLs are compared ignoring case, so a change of case only does not count as a change.
    /// </summary>
    public bool LogoChanged => !string.Equals(OldConfig.Personalization.LogoUrl, ServerConfig.Personalization.LogoUrl, StringComparison.OrdinalIgnoreCase);
    public bool PrinterProvisioningModeChanged => !OldConfig.PrinterProvisioning.CompatibilityMode.Equals(ServerConfig.PrinterProvisioning.CompatibilityMode);
}
