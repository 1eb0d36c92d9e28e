/*
 * Turns printer-related signals into runs of a single printer-update task supplied by the caller.
 * StartListening wraps the task factory in a TaskHandler and subscribes according to the flags
 * passed: driver-store and provisioning-profile topics on the print-server messaging client,
 * server config changes, client mode option changes and user login. Topic and server config
 * signals go to the delayed executor built in the constructor, which calls back into
 * TriggerTaskExecutor. Login and client mode changes call TriggerTaskExecutor at once. Each
 * StartListening call first drops the earlier subscriptions, and DisposeAsync waits for the most
 * recently started update.
 */
using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.Models.Messages.Topics;
using DesktopClient.Shared.Models.Messages.Topics.DriverStoreChanged;
using DesktopClient.Shared.RestApi.Models.DriverStore;
using DesktopClient.Shared.Services;
using DesktopClient.Ipc.Client.Messaging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Sellerex.Async;

namespace DesktopClient.Agent.Library.Services.PrinterProvisioning;

public sealed class PrinterProvisioningEventsWatcher : IAsyncDisposable
{
    private readonly ILogger<PrinterProvisioningEventsWatcher> _logger;

    private readonly Library.SessionManagment.UserSessionManager _userSessionManager;

    private readonly IOptionsMonitor<GeneralOptions> _generalOptions;

    /// <summary>
    /// Subscription handles stay null when their flag was not requested, so StopListening can
    /// dispose them unconditionally.
    /// </summary>
    private IDisposable _driverStoreChangedSubscription;
    private IDisposable _provisioningProfilesChangedSubscription;

    /// <summary>
    /// Replaced on every StartListening call, so triggers after a restart run the newest task
    /// factory.
    /// </summary>
    private TaskHandler _updatePrintersTaskHandler;
    private readonly ServerConfigService _serverConfigService;
    private readonly RandomDelayedExecutor _randomDelayedExecutor;

    private readonly SubscriberProxy<IPrintServerMessagingClient> _printServerMessagingClient;
    /// <summary>
    /// Holds only the latest run; DisposeAsync reads and clears it under _lock.
    /// </summary>
    private Task _lastTriggeredTask;
    private readonly object _lock = new();
    private IDisposable _generalOptionsChanged;
    /// <summary>
    /// Baseline for OnGeneralOptionsChanged, which reacts only when the client mode actually
    /// differs from this value.
    /// </summary>
    private ClientMode _lastClientMode;


   public PrinterProvisioningEventsWatcher(
        ILogger<PrinterProvisioningEventsWatcher> logger,
        SubscriberProxy<IPrintServerMessagingClient> printServerMessagingClient,
        IOptionsMonitor<GeneralOptions> generalOptions,
        Library.SessionManagment.UserSessionManager userSessionManager,
        ServerConfigService serverConfigService,
        RandomDelayedExecutorFactory randomDelayedExecutorFactory)
    {
        _logger = logger;
        _userSessionManager = userSessionManager;
        _generalOptions = generalOptions;
        _serverConfigService = serverConfigService;
        // The executor's callback is TriggerTaskExecutor, so delayed triggers end up in the same
        // path as immediate ones.
        _randomDelayedExecutor = randomDelayedExecutorFactory.Create("Updating printers after driver store or provisioning profiles changed", TriggerTaskExecutor);
        _printServerMessagingClient = printServerMessagingClient;
    }

    public void StartListening(Func<Task> taskFactory, NotificationSubscriptions subscriptions)
    {
        lock (_lock)
        {
            // Unsubscribing first keeps repeated calls from attaching the same handlers twice and
            // firing duplicate updates.
            StopListening();

            // Snapshot taken before the OnChange subscription, so only a later mode change counts
            // as a change.
            _lastClientMode = _generalOptions.CurrentValue.ClientMode;

            _updatePrintersTaskHandler = new(taskFactory);

            if (subscriptions.HasFlag(NotificationSubscriptions.DriverStoreChanged))
            {
                _driverStoreChangedSubscription = _printServerMessagingClient.Subscribe<IEnumerable<DriversCapturesCollection>>(new DriverStoreChangedTopic(),
                    _ => OnDriverStoreChanged());
            }

            if (subscriptions.HasFlag(NotificationSubscriptions.PrinterProvisioningProfilesChanged))
            {
                _provisioningProfilesChangedSubscription = _printServerMessagingClient.Subscribe<object>(new PrinterProvisioningChangedTopic(),
                    _ => OnPrinterProvisioningChanged());
            }

            if (subscriptions.HasFlag(NotificationSubscriptions.PrinterProvisioningModeChanged))
            {
                _serverConfigService.ServerConfigChanged += OnServerConfigChanged;
            }

            if (subscriptions.HasFlag(NotificationSubscriptions.PublicPrivateModeChanged))
            {
                _generalOptionsChanged = _generalOptions.OnChange(OnGeneralOptionsChanged);
            }

            if (subscriptions.HasFlag(NotificationSubscriptions.UserLogged))
            {
                // A login that happened before this call raises no UserLogged for this handler, so
                // the update runs immediately for an existing session.
                if (_userSessionManager.IsLoggedIn)
                {
                    OnUserLogged(this, _userSessionManager.UserSession);
                }

                _userSessionManager.UserLogged += OnUserLogged;
            }
        }
    }

    public void StopListening()
    {
        // Removing a handler that was never attached leaves a C# event unchanged, so this is fine
        // even on the first call.
        _serverConfigService.ServerConfigChanged -= OnServerConfigChanged;
        _userSessionManager.UserLogged -= OnUserLogged;

        _driverStoreChangedSubscription?.Dispose();
        _driverStoreChangedSubscription = null;
        _provisioningProfilesChangedSubscription?.Dispose();
        _provisioningProfilesChangedSubscription = null;
        _generalOptionsChanged?.Dispose();
        _generalOptionsChanged = null;
    }

    private void OnUserLogged(object sender, UserSession e)
    {
        _logger.LogInformation("User logged in. Triggering printer update.");
        TriggerTaskExecutor();
    }

    private void TriggerTaskExecutor()
    {
        // Earlier tasks are not tracked; only the one started last is awaited on disposal.
        _lastTriggeredTask = _updatePrintersTaskHandler.Execute();
    }

    private void OnDriverStoreChanged()
    {
        _logger.LogInformation("Driver store changed event received.");
        _randomDelayedExecutor.StartTimerExecution();
    }

    private void OnPrinterProvisioningChanged()
    {
        _logger.LogInformation("Printer provisioning changed event received.");
        _randomDelayedExecutor.StartTimerExecution();
    }

    private void OnServerConfigChanged(object sender, ServerConfigChanged e)
    {
        // Other server config changes are ignored here.
        if (e.PrinterProvisioningModeChanged)
        {
            _logger.LogInformation("Server configuration changed affecting printer provisioning mode.");
            _randomDelayedExecutor.StartTimerExecution();
        }
    }

    private void OnGeneralOptionsChanged(GeneralOptions options)
    {
        // OnChange fires for any change to the options; for example, Private to Private returns
        // here, while Private to Public triggers an update and stores Public as the new baseline.
        if (options.ClientMode == _lastClientMode)
        {
            return;
        }

        _logger.LogInformation("Public/private mode changed. Triggering printer update.");
        TriggerTaskExecutor();

        _lastClientMode = options.ClientMode;
    }

    public async ValueTask DisposeAsync()
    {
        // The executor is disposed first, before the subscriptions are removed and the final task
        // is awaited.
        _randomDelayedExecutor.Dispose();
        StopListening();

        Task lastTriggeredTask;
        // Taking and clearing the handle under the lock lets disposal await it without holding the
        // lock.
        lock (_lock)
        {
            lastTriggeredTask = _lastTriggeredTask;
            _lastTriggeredTask = null;
        }

        // A failed update is logged as a warning instead of escaping from disposal.
        try
        {
            await (lastTriggeredTask ?? Task.CompletedTask);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Exception occurred while awaiting the last triggered printer update task during disposal.");
        }
    }
}
