/*
 * Chooses the OAuth scope string for user sign-in from the server version in the current server
 * config. Embedded client mode gets the scope set that includes offline access.
 */
using System;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Security;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Library.Providers;

public class UserOAuthScopesProvider
{
    private readonly IOptionsSnapshot<GeneralOptions> _generalOptions;
    private readonly ServerConfigService _serverConfigService;

    public UserOAuthScopesProvider(IOptionsSnapshot<GeneralOptions> generalOptions, ServerConfigService serverConfigService)
    {
        _generalOptions = generalOptions;
        _serverConfigService = serverConfigService;
    }

    public string GetScopes()
    {
        // The scopes depend on the server version, so a config that is not loaded yet throws
        // InvalidOperationException instead of returning a default.
        if (_serverConfigService.ServerConfig == null)
        {
            throw new InvalidOperationException("Server config is null");
        }

        if (_generalOptions.Value.ClientMode == ClientMode.Embedded)
        {
            return WellKnownOAuthScope.UserScopesIncludingOfflineAccess(_serverConfigService.ServerConfig.Version);
        }

        return WellKnownOAuthScope.UserScopes(_serverConfigService.ServerConfig.Version);
    }
}
