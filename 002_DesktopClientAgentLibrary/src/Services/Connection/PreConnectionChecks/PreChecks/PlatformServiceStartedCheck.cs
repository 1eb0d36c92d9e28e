/*
 * Pre-connection check that passes only while the platform service state is Running. It reads
 * ServiceClientStateProvider on each check and makes no API call. Every state change from that
 * provider is forwarded as a ValidationStateChanged event carrying the recomputed result.
 */
using System;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Services;

namespace DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks.PreChecks;

internal class PlatformServiceStartedCheck : IConnectionPreCheck
    {
        private readonly ServiceClientStateProvider _desktopClientServiceStateProvider;
        private readonly ValidationStateInfo _errorState;
        private readonly ValidationStateInfo _okState;

        public PlatformServiceStartedCheck(ITranslationProvider translationProvider,
            ICallerProxy<IConfigurationService> configurationService, ServiceClientStateProvider desktopClientServiceStateProvider)
        {
            _desktopClientServiceStateProvider = desktopClientServiceStateProvider;
            _desktopClientServiceStateProvider.ServiceClientStateChanged += OnServiceStateChanged;

            // Both results are built once and reused, so the failure text is translated when the
            // check is constructed.
            _errorState = new ValidationStateInfo()
            {
                State = ValidationState.Failed,
                TranslatedError = translationProvider.GetTranslation("HealthCheck.ServiceIsNotStartedYet")
            };
            _okState = new ValidationStateInfo() { State = ValidationState.Passed };
        }

        public int ExecutionOrder => 5;

        public string Name => "PlatformServiceStarted";

        public event EventHandler<ValidationStateChangedEventArgs> ValidationStateChanged;

        private void OnServiceStateChanged(object sender, HostedServiceState e)
        {
            // Raised for every provider change, even when the pass or fail outcome stays the same.
            ValidationStateChanged?.Invoke(this, new ValidationStateChangedEventArgs(State));
        }

        public bool CallsAPI => false;

        public Task<ValidationStateInfo> Check()
        {
            return Task.FromResult(State);
        }

        private ValidationStateInfo State
        {
            get
            {
                // Every state other than Running fails, including StartPending and Unknown.
                if (!_desktopClientServiceStateProvider.IsStarted)
                    return _errorState;
                return _okState;
            }
        }
    }
