/*
 * Checks whether the server version is compatible with this client by querying the configuration
 * service over IPC. HealthCheckInfoChanged never fires, because its accessors discard subscribers,
 * so callers see changes only by calling Check again.
 */
using System;
using System.Threading.Tasks;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.Services.HealthCheck.HealthChecks
{
    internal class VersionCompatibilityHealthCheck : IHealthCheck
    {
        private readonly ILogger _logger;
        private readonly ITranslationProvider _translationProvider;
        private readonly ICallerProxy<IConfigurationService> _configurationService;

        public string Name => "VersionCompatibility";
        public event EventHandler<HealthStateChangedEventArgs>? HealthCheckInfoChanged
        {
            add { }
            remove { }
        }

        public VersionCompatibilityHealthCheck(
            ILogger<VersionCompatibilityHealthCheck> logger,
            ITranslationProvider translationProvider,
            ICallerProxy<IConfigurationService> configurationService)
        {
            _logger = logger;
            _translationProvider = translationProvider;
            _configurationService = configurationService;
        }

        public async Task<HealthCheckInfo> Check()
        {
            CompatiblityCheckResult compatibilityResult;
            try
            {
                compatibilityResult = await _configurationService.CallAsync(x => x.IsServerCompatibleAsync());
            }
            catch (Exception ex)
            {
                // A failed call yields Error with no translated message, unlike the incompatible
                // case below.
                _logger.LogError(ex, "Checking version compatibility health check failed | Error={Message}", ex.Message);
                return new HealthCheckInfo
                {
                    HealthCheckState = HealthState.Error,
                };
            }

            if (compatibilityResult.Compatible)
            {
                return new HealthCheckInfo
                {
                    HealthCheckState = HealthState.Healthy,
                };
            }

            _logger.LogError("Desktop client is incompatible with the server");
            // The translation is used as a format string with MinimumServerVersion filled into its
            // {0} placeholder; a translation without a placeholder simply leaves the version out.
            return new HealthCheckInfo
            {
                HealthCheckState = HealthState.Error,
                TranslatedError = string.Format(_translationProvider.GetTranslation("HealthCheck.ServerVersionLowerThanMinimum"), compatibilityResult.MinimumServerVersion)
            };
        }
    }
}
