using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Shared.Configuration.Options;

namespace DesktopClient.Agent.Library;

/// <summary>
/// Aggregated class for configuration saved in the config.json
/// file. It aggregates main and job processor configurations as well.
/// </summary>
public class SettingsOptions
{
    #region public
    
    /// <summary>
    /// Authentication settings.
    /// </summary>
    public AuthenticationOptions AuthenticationOptions { get; set; } = new AuthenticationOptions();
    
    /// <summary>
    /// Connection settings.
    /// </summary>
    public ConnectionOptions ConnectionOptions { get; set; } = new ConnectionOptions();
    
    /// <summary>
    /// General and network settings.
    /// </summary>
    public GeneralOptions GeneralOptions { get; set; } = new GeneralOptions();
    
    /// <summary>
    /// Job processing for both websocket and lpr processor.
    /// </summary>
    public JobProcessingOptions JobProcessingOptions { get; set; } = new JobProcessingOptions();
    
    /// <summary>
    /// Fallback printing settings.
    /// </summary>
    public FallbackPrintingOptions FallbackPrintingOptions { get; set; } = new FallbackPrintingOptions();
    
    /// <summary>
    /// Lpm - websocket job processor, filters...
    /// </summary>
    public LpmOptions LpmOptions { get; set; } = new LpmOptions();
    
    /// <summary>
    /// Application settings - last selected printer...
    /// </summary>
    public AppOptions AppOptions { get; set; } = new AppOptions();
    #endregion
}
