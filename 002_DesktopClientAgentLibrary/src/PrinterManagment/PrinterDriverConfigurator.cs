/*
 * Applies printer configurations by running a configure-printers operation created for each
 * attempt. When provisioning is disabled in the current options, the update returns at once.
 * Otherwise a one-slot async semaphore runs updates one after another. A call can be skipped when
 * its printers equal those of the last successful run. A failed run is retried for as long as the
 * user accepts an interactive notification. One cancellation token source, cancelled by
 * DisposeAsync, both stops waiting callers and is passed to running operations.
 */
using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Agent.Library.Services.Operations;
using DesktopClient.Agent.Library.SessionManagment.Repository;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Nito.AsyncEx;

namespace DesktopClient.Agent.Library.PrinterManagment
{
    public interface IPrinterDriverConfigurator
    {
        Task UpdatePrintersAsync(
            IEnumerable<PrinterConfigurationInfo> printers,
            bool failSilently, bool onlyIfChanged);
    }

    internal class PrinterDriverConfigurator : IPrinterDriverConfigurator, IAsyncDisposable
    {
        private readonly ILogger _logger;
        private readonly INotificationService _notificationService;
        private readonly OperationsFactory _operationFactory;
        private readonly ITranslationProvider _translationProvider;
        private readonly IOptionsMonitor<PrinterProvisioningOptions> _printerProvisioningOptions;
        /// <summary>
        /// One slot, so at most one update runs and others queue. Waiting with the stopping token
        /// throws OperationCanceledException once disposal has begun.
        /// </summary>
        private readonly AsyncSemaphore _asyncSemaphore = new AsyncSemaphore(1);
        private readonly CancellationTokenSource _stoppingCancellationTokenSource = new CancellationTokenSource();
        private readonly Task _runningOperationTask = Task.CompletedTask;
        private readonly object _lock = new();
        /// <summary>
        /// Printers from the last successful run; set only on success, so a failed run is never
        /// treated as unchanged.
        /// </summary>
        private IEnumerable<PrinterConfigurationInfo>? _lastPrinterDrivers;

        public PrinterDriverConfigurator(ILogger<PrinterDriverConfigurator> logger, 
            INotificationService notificationService, OperationsFactory operationFactory,
            ITranslationProvider translationProvider,
            IOptionsMonitor<PrinterProvisioningOptions> printerProvisioningOptions)
        {
            _logger = logger;
            _notificationService = notificationService;
            _operationFactory = operationFactory;
            _translationProvider = translationProvider;
            _printerProvisioningOptions = printerProvisioningOptions;
        }

        /// <summary>
        /// Cancelling first makes waiting updates and a running operation stop. The task read under
        /// the lock is awaited, and the semaphore is taken so a running update has finished before
        /// the token source is disposed.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            _stoppingCancellationTokenSource.Cancel();

            Task task;
            lock (_lock)
            {
                task = _runningOperationTask;
            }

            await task.ConfigureAwait(false);
            using (await _asyncSemaphore.LockAsync().ConfigureAwait(false))
            {
            }

            _stoppingCancellationTokenSource.Dispose();
        }

        public async Task UpdatePrintersAsync(
            IEnumerable<PrinterConfigurationInfo> printers,
            bool failSilently, bool onlyIfChanged)
        {
            // Read through CurrentValue before taking the semaphore, so an option change applies
            // on the next call.
            if (!_printerProvisioningOptions.CurrentValue.Enabled)
            {
                return;
            }

            using (await _asyncSemaphore.LockAsync(_stoppingCancellationTokenSource.Token).ConfigureAwait(false))
            {
                // Equals here is the collection's own equality, which for a List is reference
                // equality. Passing a new list with the same items still runs the update; only the
                // same instance is skipped.
                if (onlyIfChanged && 
                    _lastPrinterDrivers?.Equals(printers) == true)
                {
                    _logger.LogDebug("Updating printers skipped, no changes have been made.");

                    return;
                }

                await ExecuteUpdatePrintersOperationAsync(printers, failSilently).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Each attempt creates and disposes a fresh operation. A true result from RunAsync records
        /// the printers and ends the loop. A false result or an exception leads to the prompt
        /// below, and an answer other than false starts another attempt.
        /// </summary>
        private async Task ExecuteUpdatePrintersOperationAsync(
            IEnumerable<PrinterConfigurationInfo> printers, bool failSilently)
        {
            while (true)
            {
                try
                {
                    using var operation = _operationFactory.CreateConfigurePrintersOperation(printers);
                    if (await operation.RunAsync(_stoppingCancellationTokenSource.Token).ConfigureAwait(false))
                    {
                        _lastPrinterDrivers = printers;
                        break;
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions, including cancellation of the operation, are caught and logged
                    // here; the check below then ends the loop when stopping.
                    _logger.LogError(exception, "Updating printers failed | Error={Message}", exception.Message);
                }

                // In silent mode, or once stopping, the user is never prompted; the failure is only
                // logged.
                if (failSilently || _stoppingCancellationTokenSource.IsCancellationRequested)
                {
                    break;
                }

                var notification = new InteractiveNotification(
                    _translationProvider.GetTranslation("Notification.ConfiguringPrintersFailed.Title"),
                    _translationProvider.GetTranslation("Notification.ConfiguringPrintersFailed.Detail"),
                    _translationProvider.GetTranslation("Button.Yes.Text"),
                    _translationProvider.GetTranslation("Button.Cancel.Text"));

                // A false answer from the notification gives up and leaves _lastPrinterDrivers
                // unchanged.
                if (false == await _notificationService.SendInteractiveNotification(notification).ConfigureAwait(false))
                {
                    break;
                }
            };
        }
    }
}
