/*
 * Holds the print server's configuration for the service. GetServerConfig, a single REST fetch, is
 * the factory of the resettable lazy ServerConfig, which is reset whenever the client reconnects
 * so the next await fetches again. Live SettingsChanged messages from the server's messaging
 * channel are applied only when they touch a monitored key or list no properties at all: the
 * current value is cloned, patched by UpdateConfig and swapped into ServerConfig, and both the old
 * and new objects are published as ServerConfigChanged over local IPC. An AsyncLock serializes
 * these updates, and Dispose detaches both subscriptions.
 */
using DesktopClient.Service.Providers;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.Models.Messages.Commands;
using DesktopClient.Shared.Models.Messages.Topics;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models.ServerConfig;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Sellerex.Async;
using Sellerex.Extensions;

namespace DesktopClient.Service.Configuration
{
    /// <summary>
    /// Setting names as they appear in SettingsChanged.Properties; UpdateConfig switches on these
    /// strings, so they must match the server's keys exactly, including case.
    /// </summary>
    internal static class ServerConfigKeys
    {
        public const string SetupEjmLink = "setup.ejm.link";
        public const string SetupEjmLinkTitle = "setup.ejm.linkTitle";
        public const string SetupCreditEnabled = "setup.credit.enabled";
        public const string SetupEnableProjects = "setup.enableProjects";
        public const string SetupEnableNoProject = "setup.enableNoProject";
        public const string SetupUsersCreateNewUsersLpm = "setup.users.createNewUsers.lpm";
        public const string SetupQuotaEnabled = "setup.quota.enabled";
        public const string SetupCurrencyPrecision = "setup.currencyPrecision";
        public const string SetupCurrency = "setup.currency";
        public const string SetupReceiveViaLPRPort = "setup.receiveViaLPR.port";
        public const string SetupAccountingMode = "setup.accounting.mode";
        public const string SetupUserCanChangePIN = "setup.userCanChangePIN";
        public const string SetupPersonalizationLogoUrl = "setup.personalization.logoUrl";
        public const string SetupPrinterProvisioningMode = "setup.printerProvisioning.mode";
        public const string SetupJobsIppsRequireAuthentication = "setup.jobs.ippsRequireAuthentication";
    }

    internal class ServerConfigurationProvider : IDisposable
    {
        /// <summary>
        /// Printer provisioning mode value that means the server runs in compatibility mode.
        /// </summary>
        private const int PrinterProvisioningCompatibilityMode = 1;
        /// <summary>
        /// Filter for OnSettingsChanged: a message whose properties contain none of these keys is
        /// dropped without touching the cached config.
        /// </summary>
        private static readonly HashSet<string> _monitoredKeys = new HashSet<string>
        {
            ServerConfigKeys.SetupEjmLink,
            ServerConfigKeys.SetupEjmLinkTitle,
            ServerConfigKeys.SetupCreditEnabled,
            ServerConfigKeys.SetupEnableProjects,
            ServerConfigKeys.SetupEnableNoProject,
            ServerConfigKeys.SetupUsersCreateNewUsersLpm,
            ServerConfigKeys.SetupQuotaEnabled,
            ServerConfigKeys.SetupCurrencyPrecision,
            ServerConfigKeys.SetupCurrency,
            ServerConfigKeys.SetupReceiveViaLPRPort,
            ServerConfigKeys.SetupAccountingMode,
            ServerConfigKeys.SetupUserCanChangePIN,
            ServerConfigKeys.SetupPersonalizationLogoUrl,
            ServerConfigKeys.SetupPrinterProvisioningMode,
            ServerConfigKeys.SetupJobsIppsRequireAuthentication
        };

        private readonly ILogger _logger;
        private readonly RestClientApiV3PrintServer _restClientApiV3PrintServer;
        private readonly IDisposable? _settingsChanged;
        private readonly ILocalPublisher _ipcEvents;
        private readonly IClientConnectionStateProvider _clientConnectionStateProvider;
        /// <summary>
        /// Serializes the read-clone-exchange sequence, so two messages arriving together cannot
        /// both clone the same old config, where the later exchange would discard the earlier
        /// change.
        /// </summary>
        private readonly AsyncLock _updateLock = new AsyncLock();
        private bool _disposedValue;

        /// <summary>
        /// Shared lazily loaded config awaited by consumers such as the compatibility check; its
        /// value is replaced by OnSettingsChanged and reset on reconnect.
        /// </summary>
        public AsyncLazyResetable<ServerConfig> ServerConfig { get; }

        public ServerConfigurationProvider(
            ILogger<ServerConfigurationProvider> logger,
            RestClientApiV3PrintServer restClientApiV3PrintServer,
            IPrintServerMessagingClient printServerMessagingClient,
            ILocalPublisher ipcEvents,
            IClientConnectionStateProvider clientConnectionStateProvider)
        {
            _logger = logger;
            _restClientApiV3PrintServer = restClientApiV3PrintServer;
            // The returned subscription is kept so that Dispose can end it.
            _settingsChanged = printServerMessagingClient.Subscribe<SettingsChanged>(
                new SettingsChangedTopic(),
                message => OnSettingsChanged(message));
            _ipcEvents = ipcEvents;
            _clientConnectionStateProvider = clientConnectionStateProvider;
            // Unsubscribed in Dispose; without that, the connection provider would keep this
            // instance alive and keep resetting its config.
            _clientConnectionStateProvider.ClientConnected += OnClientConnected;

            // AsyncLazyFlags.None keeps a failed fetch as the result until Reset is called,
            // which happens on the next client connect.
            ServerConfig = new AsyncLazyResetable<ServerConfig>(
                GetServerConfig, AsyncLazyFlags.None);
        }

        /// <summary>
        /// Factory of ServerConfig: one REST call plus a debug log of the main fields. Exceptions
        /// from the call are not caught here, so they reach whoever awaits ServerConfig, e.g. the
        /// 400 Bad Request that CompatibilityChecker handles.
        /// </summary>
        private async Task<ServerConfig> GetServerConfig()
        {
            var serverConfig = await _restClientApiV3PrintServer.GetServerConfig();
            _logger.LogDebug(
                "Server config loaded. | ServerVersion={ServerVersion} | AccountingMode={AccountingMode} | CreditEnabled={CreditEnabled} | ProjectsEnabled={ProjectsEnabled} | QuotaEnabled={QuotaEnabled} | DesktopClientLinkTitle={DesktopClientLinkTitle} | DesktopClientLink={DesktopClientLink} | CurrencyPrecision={CurrencyPrecision} | Currency={Currency} | LprPort={LprPort} | UserCanChangePIN={UserCanChangePIN} | LogoUrl={LogoUrl} | PrinterProvisioningCompatibilityMode={PrinterProvisioningCompatibilityMode} | JobIppsRequireAuthentication={JobIppsRequireAuthentication}",
                serverConfig.Version,
                serverConfig.Accounting.Mode,
                serverConfig.Credit.Enabled,
                serverConfig.Projects.Enabled,
                serverConfig.Quota.Enabled,
                serverConfig.DesktopClient.Title,
                serverConfig.DesktopClient.Link,
                serverConfig.Locale.CurrencyPrecision,
                serverConfig.Locale.Currency,
                serverConfig.Network.LprPort,
                serverConfig.Users.UserCanChangePin,
                serverConfig.Personalization.LogoUrl,
                serverConfig.PrinterProvisioning.CompatibilityMode,
                serverConfig.IppsJobs.Ipp.RequireAuthentication);
            return serverConfig;
        }

        private void OnClientConnected(object? sender, EventArgs e)
        {
            // Clears the cached value so the next await fetches fresh config after the connection
            // comes up.
            ServerConfig.Reset();
        }

        private void OnSettingsChanged(SettingsChanged message)
        {
            // An empty property set counts as an update. For example, {"setup.currency": ...}
            // passes, {"some.other.key": ...} is ignored, and {} passes and publishes a
            // ServerConfigChanged even though UpdateConfig changes nothing.
            var containsUpdate = message.Properties.Count == 0 || _monitoredKeys.Any(x => message.Properties.ContainsKey(x));
            if (!containsUpdate)
            {
                return;
            }

            // Runs on the thread pool so the message callback returns immediately instead of
            // waiting for the lock and the IPC publish.
            Task.Run(async () =>
            {
                // If nothing has requested the config yet, there is no value to patch; the first
                // await later loads the current settings from the server anyway.
                if (!ServerConfig.ValueAsync.IsStarted)
                {
                    return;
                }

                using (await _updateLock.LockAsync())
                {
                    // UpdateConfig patches the object returned by CloneJson, and ExchangeAsync
                    // then installs that object as the new value.
                    var newConfig = (await ServerConfig).CloneJson()!;
                    UpdateConfig(message, newConfig);
                    // ExchangeAsync returns the previous value, which goes into the event together
                    // with the patched one.
                    var oldConfig = await ServerConfig.ExchangeAsync(newConfig);
                    await _ipcEvents.Publish(new ServerConfigChanged(oldConfig, newConfig));
                }
            });
        }

        /// <summary>
        /// Applies each property in the message to config, ignoring keys it does not handle, and
        /// collects name to (old, new) pairs only for the debug log below. Some sub-objects are
        /// replaced with newly constructed ones, while DesktopClient, Locale, Network and
        /// LocalPrintMonitoring have a field assigned in place.
        /// </summary>
        private void UpdateConfig(SettingsChanged e, ServerConfig config)
        {
            var changedValues = new Dictionary<string, KeyValuePair<object, object>>();
            foreach (var (key, stringValue) in e.Properties)
            {
                // Computed for every key but used only by the boolean settings. The match is exact
                // and case-sensitive: "1" and "true" give true, while "True", "yes" or "0" give
                // false.
                var boolValue = stringValue is "1" or "true";
                switch (key)
                {
                    case ServerConfigKeys.SetupJobsIppsRequireAuthentication:
                        changedValues["JobsIppsRequireAuthentication"] = new KeyValuePair<object, object>(config.IppsJobs.Ipp.RequireAuthentication, boolValue);
                        config.IppsJobs = new JobsIppSetting(boolValue);
                        break;
                    case ServerConfigKeys.SetupCreditEnabled:
                        changedValues["CreditEnabled"] = new KeyValuePair<object, object>(config.Credit.Enabled, boolValue);
                        config.Credit = new Credit(boolValue);
                        break;
                    case ServerConfigKeys.SetupEnableProjects:
                        changedValues["EnableProjects"] = new KeyValuePair<object, object>(config.Projects.Enabled, boolValue);
                        // Projects is rebuilt with its existing ScanWithoutProjects value, so only
                        // Enabled changes.
                        config.Projects = new Projects(boolValue, config.Projects.ScanWithoutProjects);
                        break;
                    case ServerConfigKeys.SetupQuotaEnabled:
                        changedValues["QuotaEnabled"] = new KeyValuePair<object, object>(config.Quota.Enabled, boolValue);
                        config.Quota = new Quota(boolValue);
                        break;
                    case ServerConfigKeys.SetupUsersCreateNewUsersLpm:
                        changedValues[nameof(config.LocalPrintMonitoring.UserCreatingAllowed)] = new KeyValuePair<object, object>(config.LocalPrintMonitoring.UserCreatingAllowed, boolValue);
                        config.LocalPrintMonitoring.UserCreatingAllowed = boolValue;
                        break;
                    case ServerConfigKeys.SetupEjmLinkTitle:
                        changedValues["DesktopClientLinkTitle"] = new KeyValuePair<object, object>(config.DesktopClient.Title, stringValue);
                        config.DesktopClient.Title = stringValue;
                        break;
                    case ServerConfigKeys.SetupEjmLink:
                        changedValues["DesktopClientLink"] = new KeyValuePair<object, object>(config.DesktopClient.Link, stringValue);
                        config.DesktopClient.Link = stringValue;
                        break;
                    case ServerConfigKeys.SetupCurrencyPrecision:
                        // Convert.ToInt16 throws FormatException for non-numeric text and
                        // OverflowException outside -32768..32767; the exception leaves the
                        // Task.Run body, so neither the exchange nor the ServerConfigChanged event
                        // happens for that message.
                        changedValues[nameof(config.Locale.CurrencyPrecision)] = new KeyValuePair<object, object>(config.Locale.CurrencyPrecision, Convert.ToInt16(stringValue));
                        config.Locale.CurrencyPrecision = Convert.ToInt16(stringValue);
                        break;
                    case ServerConfigKeys.SetupReceiveViaLPRPort:
                        // Same parsing rules, using Int32; e.g. "515" sets LprPort to 515.
                        changedValues[nameof(config.Network.LprPort)] = new KeyValuePair<object, object>(config.Network.LprPort, Convert.ToInt32(stringValue));
                        config.Network.LprPort = Convert.ToInt32(stringValue);
                        break;
                    case ServerConfigKeys.SetupCurrency:
                        changedValues[nameof(config.Locale.Currency)] = new KeyValuePair<object, object>(config.Locale.Currency, stringValue);
                        config.Locale.Currency = stringValue;
                        break;
                    case ServerConfigKeys.SetupAccountingMode:
                        // Enum.TryParse accepts member names (case-sensitive) and numeric strings;
                        // on failure the accounting mode stays unchanged and only a warning is
                        // logged.
                        if (Enum.TryParse(stringValue, out AccountingMode newMode))
                        {
                            changedValues["AccountingMode"] = new KeyValuePair<object, object>(config.Accounting.Mode, newMode);
                            config.Accounting = new Accounting(newMode);
                            break;
                        }
                        _logger.LogWarning("Failed to parse accounting mode. | Value={Value}", stringValue);
                        break;
                    case ServerConfigKeys.SetupUserCanChangePIN:
                        changedValues[nameof(config.Users.UserCanChangePin)] = new KeyValuePair<object, object>(config.Users.UserCanChangePin, boolValue);
                        config.Users = new Users(boolValue);
                        break;
                    case ServerConfigKeys.SetupPersonalizationLogoUrl:
                        changedValues[nameof(config.Personalization.LogoUrl)] = new KeyValuePair<object, object>(config.Personalization.LogoUrl, stringValue);
                        config.Personalization = new Personalization(stringValue);
                        break;
                    case ServerConfigKeys.SetupPrinterProvisioningMode:
                        // Any mode other than PrinterProvisioningCompatibilityMode maps to false,
                        // e.g. "1" gives true, "0" or "2" give false.
                        var newValue = Convert.ToInt16(stringValue) == PrinterProvisioningCompatibilityMode;
                        changedValues["PrinterProvisioningMode"] = new KeyValuePair<object, object>(config.PrinterProvisioning.CompatibilityMode, newValue);
                        config.PrinterProvisioning = new PrinterProvisioning(newValue);
                        break;
                    // Keys with no case here, monitored or not, leave config unchanged and add
                    // nothing to the log.
                    default:
                        break;
                }
            }

            // Logs anonymous Name/OldValue/NewValue entries; an update that changed nothing logs
            // an empty sequence.
            _logger.LogDebug(
                "Server config changed. | MonitoredChangedValues={ChangedValues}",
                changedValues.Select(changedValue => new { Name = changedValue.Key, OldValue = changedValue.Value.Key, NewValue = changedValue.Value.Value }));
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls unsubscribe only once.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _clientConnectionStateProvider.ClientConnected -= OnClientConnected;
                    _settingsChanged?.Dispose();
                }
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
