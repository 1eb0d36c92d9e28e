/*
 * Pre-connection check that asks the configuration service over IPC whether the server version is
 * compatible, and reports the minimum server version when it is not.
 */
using System;
using System.Threading.Tasks;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks.PreChecks;

internal class VersionCompatibilityCheck : IConnectionPreCheck
    {
        private readonly ILogger _logger;
        private readonly ITranslationProvider _translationProvider;
        private readonly ICallerProxy<IConfigurationService> _configurationService;

        /// <summary>
        /// Adding or removing handlers does nothing, so this check never raises state changes; its
        /// result comes only from calling Check.
        /// </summary>
        public event EventHandler<ValidationStateChangedEventArgs> ValidationStateChanged
        {
            add { }
            remove { }
        }

        public VersionCompatibilityCheck(ILogger<VersionCompatibilityCheck> logger, ITranslationProvider translationProvider,
            ICallerProxy<IConfigurationService> configurationService)
        {
            _logger = logger;
            _translationProvider = translationProvider;
            _configurationService = configurationService;
        }

        public int ExecutionOrder => 6;

        public string Name => "VersionCompatibility";

        public bool CallsAPI => true;

        public async Task<ValidationStateInfo> Check()
        {
            CompatiblityCheckResult compatiblityCheckResult;
            try
            {
                compatiblityCheckResult = await _configurationService.CallAsync(x =>
                    x.IsServerCompatibleAsync());
            }
            catch (Exception ex)
            {
                // A failed IPC call is logged and reported as Failed with no error text, unlike an
                // incompatible result.
                _logger.LogError(ex, "Checking version compatibility health check failed | Error={Message}", ex.Message);
                return new ValidationStateInfo() { State = ValidationState.Failed };
            }
            
            if (compatiblityCheckResult.Compatible)
                return new ValidationStateInfo() { State = ValidationState.Passed };
            // Error holds a fixed untranslated description, while TranslatedError is a format
            // string whose first placeholder takes the minimum server version.
            return new ValidationStateInfo()
            {
                Error = "Desktop client is incompatible with the server",
                State = ValidationState.Failed,
                TranslatedError = string.Format(_translationProvider.GetTranslation("HealthCheck.ServerVersionLowerThanMinimum"),
                compatiblityCheckResult.MinimumServerVersion)

            };
            
        }
    }
