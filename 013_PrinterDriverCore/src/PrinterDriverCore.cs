/*
 * Keeps the system's printer queues in line with a desired printer list, and passes listing and
 * export calls through to the printer manager. ConfigureSystemPrinters holds a single-slot async
 * lock, compares compatible printers with the installed ones, then runs three phases in order:
 * remove, add, then update the configuration of LPR printers. Each phase rewrites the shared
 * _configuringResult progress fields, which GetStateOfPrintersUpdating returns without taking the
 * lock. StartAsync must run before any configure call. StopAsync cancels waiting callers and
 * clears the started flag under the same lock.
 */
using Nito.AsyncEx;
using Newtonsoft.Json;
using Sellerex.Async;
using PrinterDriverCore.Printers;
using PrinterDriverCore.Models;
using Microsoft.Extensions.Logging;

namespace PrinterDriverCore;

internal class PrinterDriverCore : IPrinterDriverCore, IStartableService, IPrinterDriverCoreService
{
    private readonly ILogger<PrinterDriverCore> _logger;
    private readonly IPrinterManager _printerManager;
    private readonly Drivers.IPrinterDriversModelRepository _printersDriversRepository;
    private readonly IPlatformCompatibilityComparer _platformCompatibilityComparer;
    /// <summary>
    /// Lets only one configure run, or the stop step, hold the lock at a time.
    /// </summary>
    private readonly AsyncSemaphore _lock = new(1);
    /// <summary>
    /// Cancelled by StopAsync so that callers still waiting for the lock give up, since its token
    /// is passed to LockAsync.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    /// <summary>
    /// Replaced at the start of every run, so a finished run's result object is not changed by the
    /// next run.
    /// </summary>
    private ConfiguredPrinterResult _configuringResult = new();
    private bool _started;

    public PrinterDriverCore(
        ILogger<PrinterDriverCore> logger,
        IPrinterManager printerManager,
        Drivers.IPrinterDriversModelRepository printersDriversRepository,
        IPlatformCompatibilityComparer platformCompatibilityComparer)
    {
        _logger = logger;
        _printerManager = printerManager;
        _printersDriversRepository = printersDriversRepository;
        _platformCompatibilityComparer = platformCompatibilityComparer;
    }

    public IEnumerable<PrinterInfo> GetPrinters()
        => _printerManager.GetPrinters();
    
    public Task<Printers.ExportedPrinter> ExportPrinterAsync(PrinterInfo printerInfo)
        => _printerManager.ExportPrinterAsync(printerInfo);

    /// <summary>
    /// Read without the lock, so a caller polling during a run sees the live phase, index and
    /// total.
    /// </summary>
    public ConfiguredPrinterResult GetStateOfPrintersUpdating()
        => _configuringResult;

    /// <summary>
    /// Sets the started flag before either initialization step, so a configure call made during
    /// repository initialization is not refused.
    /// </summary>
    public Task StartAsync(CancellationToken ct)
    {
        _logger.LogInformation("Initializing printer driver core... | OSVersion={OSVersion} | OSArchitecture={OSArchitecture}", Environment.OSVersion, System.Runtime.InteropServices.RuntimeInformation.OSArchitecture);
        _started = true;
        _printerManager.Initialize();
        return _printersDriversRepository.InitializeAsync(ct);
    }

    public async Task StopAsync(CancellationToken ct)
    {
        // Cancelling first makes queued ConfigureSystemPrinters calls throw rather than wait. The
        // lock is then awaited, so a run already inside finishes before the flag is cleared.
        await _cancellationTokenSource.CancelAsync();
        using (await _lock.LockAsync(ct))
            _started = false;
        // Disposed after the flag is cleared. Calling StopAsync twice would cancel a disposed
        // source.
        _cancellationTokenSource.Dispose();
    }

    public async Task<ConfiguredPrinterResult> ConfigureSystemPrinters(IEnumerable<PrinterInfo> printers)
    {
        using (await _lock.LockAsync(_cancellationTokenSource.Token))
        {
            if (!_started)
                throw new InvalidOperationException("Print service core is not started");

            // The fresh result object has its state set only by the phases below, so an early
            // return leaves it at its default.
            _configuringResult = new ConfiguredPrinterResult();

            try
            {
                _printerManager.EnsureHealthyState();
            }
            catch (Exception ex)
            {
                _logger.LogError("Printers cannot be configured | Error={Message}", ex.Message);
                _configuringResult.AnyPrinterConfigurationFailed = true;
                // An unhealthy manager ends the run before any printer is touched, and only the
                // failure flag is set.
                return _configuringResult;
            }

            var printersForCurrentPlatform = printers.Where(_platformCompatibilityComparer.IsCompatible);

            // The comparer leaves configuration out of the match, so a printer whose only change
            // is its configuration is neither removed nor added again.
            var printerComparer = new PrinterInfoComparerExcludingConfig();
            var installedDriverCorePrinters = _printerManager.GetDriverCorePrinters();
            // These are deferred LINQ queries. Each logging, Count or foreach runs Where and
            // Except again against the sources.
            var printersToRemove = installedDriverCorePrinters.Except(printersForCurrentPlatform, printerComparer);
            var printersToAdd = printersForCurrentPlatform.Except(installedDriverCorePrinters, printerComparer);
            _logger.LogDebug(
                "Configuring system printers... | Platform={Platform} | PrintersToBeAdded={PrintersToBeAdded} | PrintersToBeRemoved={PrintersToBeRemoved}",
                WellKnownPlatforms.CurrentPlatform,
                printersToAdd.Select(printer => printer.Name),
                printersToRemove.Select(printer => printer.Name));
            // Removal runs before adding, so a printer whose matched fields changed has its old
            // queue deleted before the new one is created.
            await RemovePrintersAsync(printersToRemove).ConfigureAwait(false);
            await AddPrintersAsync(printersToAdd).ConfigureAwait(false);
            // Only LPR printers get their configuration applied, and this covers all compatible
            // LPR printers, not just newly added ones.
            await UpdateConfigurationsAsync(printersForCurrentPlatform.Where(printer => printer.PortInfo.PortType == PortType.Lpr)).ConfigureAwait(false);
            // Set to Configured even when some printers failed. Callers must also check
            // AnyPrinterConfigurationFailed.
            _configuringResult.State = ConfiguringState.Configured;
            _logger.LogDebug("Printers configured. | AllPrintersConfiguredSuccessfully={AllPrintersConfiguredSuccessfully}", !_configuringResult.AnyPrinterConfigurationFailed);
            return _configuringResult;
        }
    }
    
    /// <summary>
    /// A failure on one printer is logged and flagged, and the loop goes on to the next printer.
    /// </summary>
    private async Task RemovePrintersAsync(IEnumerable<PrinterInfo> printers)
    {
        _configuringResult.State = ConfiguringState.RemovingPrinters;
        // The index counts from 1 and grows in finally, so it also advances past failures. For 3
        // printers it reads 1, 2, 3 while they are handled and ends at 4.
        _configuringResult.CurrentPrinterIndex = 1;
        _configuringResult.TotalPrinters = printers.Count();

        foreach (var printer in printers)
        {
            try
            {
                await _printerManager.RemovePrinterAsync(printer).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _configuringResult.AnyPrinterConfigurationFailed = true;
                _logger.LogError(exception, "Removing printer failed | Name={PrinterName} | Error={Message} | Payload={PrinterInfoPayload}", printer.Name, exception.Message, JsonConvert.SerializeObject(printer));
            }
            finally
            {
                _configuringResult.CurrentPrinterIndex++;
            }
        }
    }
    
    private async Task AddPrintersAsync(IEnumerable<PrinterInfo> printers)
    {
        _configuringResult.State = ConfiguringState.AddingPrinters;
        _configuringResult.CurrentPrinterIndex = 1;
        _configuringResult.TotalPrinters = printers.Count();

        foreach (var printer in printers)
        {
            try
            {
                // Only the add phase sets CurrentPrinter, so during removal and update it keeps
                // the last name added in this run.
                _configuringResult.CurrentPrinter = printer.Name;
                await _printerManager.AddPrinterAsync(printer).ConfigureAwait(false);
                // The 500 ms pause follows only a successful add. A throwing add skips it.
                await Task.Delay(500).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _configuringResult.AnyPrinterConfigurationFailed = true;
                _logger.LogError(exception, "Creating printer failed | Name={PrinterName} | Error={Message} | Payload={PrinterInfoPayload}", printer.Name, exception.Message, JsonConvert.SerializeObject(printer));
            }
            finally
            {
                _configuringResult.CurrentPrinterIndex++;
            }
        }
    }
    
    /// <summary>
    /// Same pattern as the other phases, with a 500 ms pause after each applied configuration, and
    /// the configuration name and short hash logged.
    /// </summary>
    private async Task UpdateConfigurationsAsync(IEnumerable<PrinterInfo> printers)
    {
        _configuringResult.State = ConfiguringState.ConfiguringPrinters;
        _configuringResult.CurrentPrinterIndex = 1;
        _configuringResult.TotalPrinters = printers.Count();

        foreach (var printer in printers)
        {
            try
            {
                await _printerManager.UpdateConfigurationAsync(printer).ConfigureAwait(false);
                _logger.LogInformation("Configuration to printer applied | PrinterName={PrinterName} | ConfigurationName={ConfigurationName} | ConfigurationHash={Configurationhash}", printer.Name, printer.PrinterConfiguration.Name, printer.PrinterConfiguration.Hash.ToShortString());
                await Task.Delay(500).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _configuringResult.AnyPrinterConfigurationFailed = true;
                _logger.LogError(exception, "Updating printer configuration failed | Name={PrinterName} | Error={Message} | Payload={PrinterInfoPayload}", printer.Name, exception.Message, JsonConvert.SerializeObject(printer));
            }
            finally
            {
                _configuringResult.CurrentPrinterIndex++;
            }
        }
    }
}
