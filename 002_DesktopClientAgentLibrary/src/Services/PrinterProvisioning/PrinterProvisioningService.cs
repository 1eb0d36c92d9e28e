/*
 * Keeps printers in line with what a provisioning provider reports. It tracks two mode flags:
 * compatibility mode from the server config and public mode from the general options.
 * ApplyProvisioningMode uses these flags to pick a V1 or V2 provider and to restart the events
 * watcher with matching subscriptions, handing it UpdatePrintersAsync as the task to run.
 * UpdatePrintersAsync rechecks the modes, fetches printers, skips unchanged lists and runs a
 * configure-printers operation, optionally asking the user whether to retry after a failure. An
 * AsyncLock serializes the compare-and-configure step and guards the background task handle that
 * DisposeAsync awaits.
 */
using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Agent.Library.Services.Operations;
using DesktopClient.Agent.Library.Services.PrinterProvisioning.Providers;
using DesktopClient.Agent.Library.SessionManagment.Repository;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi.Models.PrinterProvisioning;
using DesktopClient.Shared.Services;
using DesktopClient.Ipc.Client.Messaging;
using PrinterDriverCore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Nito.AsyncEx;

namespace DesktopClient.Agent.Library.Services.PrinterProvisioning;

public sealed class PrinterProvisioningService : IAsyncInitializable, IAsyncDisposable
{
    private readonly ILogger<PrinterProvisioningService> _logger;

    private readonly IOptionsMonitor<PrinterProvisioningOptions> _printerProvisioningOptions;

    private readonly IOptionsMonitor<GeneralOptions> _generalOptions;

    private readonly ServerConfigService _serverConfigService;

    /// <summary>
    /// Not reentrant: held during the compare-and-configure step and while reading or writing
    /// _runningTask.
    /// </summary>
    private readonly AsyncLock _lock = new();

    private readonly OperationsFactory _operationFactory;
    private readonly INotificationService _notificationService;
    private readonly ITranslationProvider _translationProvider;

    private readonly ProvisioningPrintersProviderFactory _provisioningPrintersProviderFactory;

    private readonly PrinterProvisioningEventsWatcher _eventsWatcher;

    private IProvisioningPrintersProvider _provisioningPrintersProvider;

    /// <summary>
    /// Last list that was configured successfully; null until the first success, so the first
    /// update always configures.
    /// </summary>
    private IEnumerable<PrinterConfigurationInfo> _lastPrinterDrivers;

    private IDisposable _generalOptionsChangeSubscription;

    private Task _runningTask;

    private bool _workingInCompatibleMode;

    private bool _workingInPublicMode;

    /// <summary>
    /// Public mode provisions for the machine; otherwise provisioning is per user.
    /// </summary>
    private ProvisioningContext ProvisioningContext =>
        _workingInPublicMode ? ProvisioningContext.Machine : ProvisioningContext.User;

    public PrinterProvisioningService(
        ILogger<PrinterProvisioningService> logger,
        IOptionsMonitor<PrinterProvisioningOptions> printerProvisioningOptions,
        IOptionsMonitor<GeneralOptions> generalOptions,
        ServerConfigService serverConfigService,
        OperationsFactory operationFactory,
        INotificationService notificationService,
        ITranslationProvider translationProvider,
        ProvisioningPrintersProviderFactory provisioningPrintersProviderFactory,
        PrinterProvisioningEventsWatcher eventsWatcher)
    {
        _logger = logger;
        _printerProvisioningOptions = printerProvisioningOptions;
        _generalOptions = generalOptions;
        _serverConfigService = serverConfigService;
        _operationFactory = operationFactory;
        _notificationService = notificationService;
        _translationProvider = translationProvider;
        _provisioningPrintersProviderFactory = provisioningPrintersProviderFactory;
        _eventsWatcher = eventsWatcher;
    }

    public Task OnInitializingAsync()
    {
        ApplyProvisioningMode();
        // Any option change rechecks both modes; the subscription is disposed in DisposeAsync.
        _generalOptionsChangeSubscription = _generalOptions.OnChange(_ => OnProvisioningModeChanged());

        // In private mode no update starts here; later updates come from the events watcher or
        // from reconnecting.
        return IsPublicMode() ? StartUpdatePrintersTask() : Task.CompletedTask;
    }

    public Task OnReconnectingAsync()
    {
        // Server config or options may have changed while disconnected, so the provider and
        // subscriptions are rebuilt before the update.
        if (DidProvisioningModeChange())
        {
            ApplyProvisioningMode();
        }

        return StartUpdatePrintersTask();
    }

   private async Task StartUpdatePrintersTask()
    {
        using var _ = await _lock.LockAsync();
        // Task.Run returns without waiting for the update. The lock here covers only storing the
        // handle; the update takes the lock again at its compare step once this one is released.
        _runningTask = Task.Run(() => UpdatePrintersAsync(true, true));
    }

    private bool IsPublicMode()
    {
        return _generalOptions.CurrentValue.ClientMode == ClientMode.Public;
    }

    private bool IsCompatibilityModeOn()
    {
        return _serverConfigService.ServerConfig.PrinterProvisioning.CompatibilityMode;
    }

    private bool DidCompatibilityModeChange()
    {
        return IsCompatibilityModeOn() != _workingInCompatibleMode;
    }

    private bool DidPublicModeChange()
    {
        return IsPublicMode() != _workingInPublicMode;
    }

    private bool DidProvisioningModeChange()
    {
        return DidCompatibilityModeChange() || DidPublicModeChange();
    }

    private void OnProvisioningModeChanged()
    {
        if (DidProvisioningModeChange())
        {
            ApplyProvisioningMode();
        }
    }

    private void ApplyProvisioningMode()
    {
        _workingInCompatibleMode = IsCompatibilityModeOn();
        _workingInPublicMode = IsPublicMode();

        // Compatibility mode selects the V1 provider; otherwise V2 is used.
        _provisioningPrintersProvider = _workingInCompatibleMode ? _provisioningPrintersProviderFactory.CreateV1() : _provisioningPrintersProviderFactory.CreateV2();

        // For example, public plus compatible gives PublicDeprecated, public without compatibility
        // gives Public3P, and private gives Private whatever the compatibility flag is.
        var subscriptions = _workingInPublicMode
            ? _workingInCompatibleMode ? ListeningModes.PublicDeprecated : ListeningModes.Public3P
            : ListeningModes.Private;

        // Watcher-driven updates skip unchanged lists and never show the retry prompt.
        _eventsWatcher.StartListening(() => UpdatePrintersAsync(true, true), subscriptions);
    }

    public async Task UpdatePrintersAsync(bool onlyIfPrintersChanged, bool failSilently, CancellationToken ct = default)
    {
        // When provisioning is disabled, nothing happens, not even a mode recheck.
        if (_printerProvisioningOptions.CurrentValue.Enabled is false)
        {
            return;
        }

        // Rechecking here means a mode change not yet applied still selects the right provider and
        // context before fetching.
        if (DidProvisioningModeChange())
        {
            ApplyProvisioningMode();
        }

        GetPrintersResult result;

        try
        {
            // A fetch failure is only logged, whatever failSilently says.
            result = await _provisioningPrintersProvider.GetPrintersAsync(ProvisioningContext, ct);
        }
        catch (Exception e)
        {
            _logger.LogWarning("Getting printers for printer provisioning failed. | Error={Message}", e.Message);
            return;
        }

        // For example, V1 returns false when no user session exists, so nothing is configured.
        if (!result.DeployPrinters)
        {
            return;
        }

        // The fetch runs outside the lock; only comparing and configuring are serialized, so two
        // configure operations never overlap.
        using var _ = await _lock.LockAsync(ct);

        // SequenceEqual compares element by element and in order, so the same printers in a
        // different order count as changed and are reconfigured.
        if (onlyIfPrintersChanged && _lastPrinterDrivers != null &&
            _lastPrinterDrivers.SequenceEqual(result.Printers))
        {
            _logger.LogDebug("Updating printers skipped, no changes have been made.");
            return;
        }

        await ExecuteUpdatePrintersOperationAsync(result.Printers, failSilently, ct);
    }

    private async Task ExecuteUpdatePrintersOperationAsync(IEnumerable<PrinterConfigurationInfo> printers,
        bool failSilently, CancellationToken ct = default)
    {
        try
        {
            using var operation = _operationFactory.CreateConfigurePrintersOperation(printers);

            var isDone = await operation.RunAsync(ct);

            // Only a true result records the list; false or an exception falls through to the
            // optional user prompt.
            if (isDone)
            {
                _lastPrinterDrivers = printers;
                return;
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Updating printers failed | Error={Message}", e.Message);
        }

        if (failSilently is false)
        {
            var notification = new InteractiveNotification(
                _translationProvider.GetTranslation("Notification.ConfiguringPrintersFailed.Title"),
                _translationProvider.GetTranslation("Notification.ConfiguringPrintersFailed.Detail"),
                _translationProvider.GetTranslation("Button.Yes.Text"),
                _translationProvider.GetTranslation("Button.Cancel.Text"));

            var notificationResponse = await _notificationService.SendInteractiveNotification(notification);

            if (notificationResponse)
            {
                // The retry passes false again, so each further failure asks again until the user
                // declines.
                await ExecuteUpdatePrintersOperationAsync(printers, false, ct);
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        _generalOptionsChangeSubscription?.Dispose();

        Task runningTask;
        // The handle is read under the lock but awaited outside it, because the running update
        // takes the same lock before configuring and would otherwise wait forever.
        using (await _lock.LockAsync())
        {
            runningTask = _runningTask;
        }

        await (runningTask ?? Task.CompletedTask);
    }
}
