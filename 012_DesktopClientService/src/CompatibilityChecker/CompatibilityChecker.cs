/*
 * Decides whether the connected print server is new enough for this client by comparing the server
 * version from the shared, lazily fetched server configuration against the configured minimum.
 * Every result carries that minimum, so callers can report which version is required whether or
 * not the check passed.
 */
using DesktopClient.Service.Configuration;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net;

namespace DesktopClient.Service.CompatibilityChecker
{
    internal class CompatibilityChecker : ICompatibilityChecker
    {
        private readonly ILogger _logger;
        private readonly ServerConfigurationProvider _serverConfigProvider;
        private readonly AppOptions _appOptions;

        public CompatibilityChecker(
            ILogger<CompatibilityChecker> logger,
            IOptions<AppOptions> appOptions,
            ServerConfigurationProvider serverConfigProvider)
        {
            _logger = logger;
            _serverConfigProvider = serverConfigProvider;
            _appOptions = appOptions.Value;
        }

        /// <summary>
        /// Returns incompatible when the version is below the minimum or when the config request
        /// failed with 400 Bad Request; any other exception from fetching the config propagates to
        /// the caller.
        /// </summary>
        public async Task<CompatiblityCheckResult> IsCompatibleAsync()
        {
            try
            {
                var serverInfo = await _serverConfigProvider.ServerConfig;
                if (serverInfo.Version < _appOptions.ServerMinimumVersion)
                {
                    _logger.LogError("MDC is incompatibile with Server. | ServerVersion={ServerVersion} | MinimumRequiredVersion={MinmumRequiredVersion}", serverInfo.Version, _appOptions.ServerMinimumVersion);
                    return new CompatiblityCheckResult(false, _appOptions.ServerMinimumVersion);
                }
            }
            catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.BadRequest)
            {
                _logger.LogError("Getting server config failed. Probably invalid print server version. | Error={Message} | MinimumRequiredVersion={MinmumRequiredVersion}", ex.Message, _appOptions.ServerMinimumVersion);
                return new CompatiblityCheckResult(false, _appOptions.ServerMinimumVersion);
            }

            // Reached when the server version is equal to or above the minimum.
            return new CompatiblityCheckResult(true, _appOptions.ServerMinimumVersion);
        }
    }
}
