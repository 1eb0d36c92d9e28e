using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi.Models.ServerConfig;

namespace DesktopClient.Shared.Services;

public interface IConfigurationService
{
    /// <summary>
    /// Get server configuration. May require getting new OAuth2 token. If fresh
    /// configuration is required, RefreshConfigurationAsync can be called. Do not call
    /// UpdateConfigurationAsync, because that leads to loop => UpdateConfigurationAsync .. trigger handler that calls UpdateConfiguration => UpdateConfigurationAsync ...
    /// </summary>
    Task<ServerConfig> GetServerConfigAsync();
    /// <summary>
    /// Separate from fetching config so callers can refuse to proceed against an incompatible
    /// server.
    /// </summary>
    Task<CompatiblityCheckResult> IsServerCompatibleAsync();
    Task<ConnectionInfo> GetConnectionInfoAsync();

    /// <summary>
    /// Waits until client configuration is loaded. Used by plugins that need to have up-to-date info. Plugin installation on starup is
    /// dependant on configuration.
    /// </summary>
    Task WaitForClientConfigurationAsync();

    /// <summary>
    /// Clear local server configuration cache and fetch new from the server.
    /// </summary>
    Task RefreshConfigurationAsync();

    Task<BasicConfigurationInfo> GetBasicConfigurationInfoAsync();
}
