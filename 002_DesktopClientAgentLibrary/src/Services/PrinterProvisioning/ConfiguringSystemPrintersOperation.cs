/*
 * Configures a fixed set of printers on the system. IPP-port printers are first registered with
 * the IPP service. Then a PrinterInfo is built for each printer, with IPP printers getting a URI
 * from that service and the rest a local queue, and the whole list goes to the printer driver core
 * service in one call. While that call runs, a background loop polls the driver core for progress
 * and publishes the current printer and an index/total counter through Detail,
 * DetailProgressCounter and Updated().
 */
using PrinterDriverCore;
using PrinterDriverCore.Models;
using DesktopClient.Service.JobProcessor.Ipp;
using DesktopClient.Service.JobProcessor.Models;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.Notification;
using DesktopClient.Agent.Library.Services.Operations;
using DesktopClient.Agent.Library.SessionManagment.Repository;
using DesktopClient.Ipc.Client.Services;
using Microsoft.Extensions.Logging;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi;

namespace DesktopClient.Agent.Library.Services.PrinterProvisioning;

internal sealed class ConfiguringSystemPrintersOperation : Operation
{
    public override string Name => "ConfiguringSystemPrinters";
    /// <summary>
    /// The display name is looked up again on every read, so it follows the translation provider's
    /// current answer.
    /// </summary>
    public override string TranslatedName => _translationProvider.GetTranslation("Operation.ConfiguringPrinters");

    private readonly ILogger _logger;
    private readonly ICallerProxy<IPrinterDriverCoreService> _printerDriverCoreServiceProxy;
    private readonly IEnumerable<PrinterConfigurationInfo> _printers;
    /// <summary>
    /// Owned by the operation and used only to stop the progress loop; Dispose cancels and then
    /// disposes it.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    private readonly ITranslationProvider _translationProvider;
    private readonly ICallerProxy<IIppService> _ippServiceProxy;

    public ConfiguringSystemPrintersOperation(ILogger<ConfiguringSystemPrintersOperation> logger,
                                              ITranslationProvider translationProvider,
                                              ICallerProxy<IPrinterDriverCoreService> printerDriverCoreServiceProxy,
                                              IEnumerable<PrinterConfigurationInfo> printers,
                                              ICallerProxy<IIppService> ippServiceProxy)
    {
        _logger = logger;
        _printerDriverCoreServiceProxy = printerDriverCoreServiceProxy;
        _printers = printers;
        _translationProvider = translationProvider;
        _ippServiceProxy = ippServiceProxy;

        // Stays empty until the first progress poll writes an index/total value.
        DetailProgressCounter = string.Empty;
    }

    #region OperationOverride

    /// <summary>
    /// IPP registration is awaited before the printer descriptions are prepared, so URI lookups run
    /// only after ConfigurePrinters has completed. Returns false only when the driver core reports
    /// that some printer failed.
    /// </summary>
    public override async Task<bool> RunAsync(CancellationToken ct)
    {
        _logger.LogInformation("Configuring printers... | Printers={Printers}", _printers.Select(printer => printer.PrinterName));

        // Started without being awaited, so the loop runs alongside the configuration call and
        // anything it throws is never observed here.
        _ = UpdateTask(ct);

        await ConfigureIppPrintersAsync().ConfigureAwait(continueOnCapturedContext: false);

        var printers = await PreparePrintersAsync().ConfigureAwait(continueOnCapturedContext: false);
        // TimeSpan.MaxValue places no time limit on the configuration call, so only ct can end it
        // early.
        var configuringResult = await _printerDriverCoreServiceProxy.CallAsync(x => x.ConfigureSystemPrinters(printers), TimeSpan.MaxValue, ct).ConfigureAwait(continueOnCapturedContext: false);

        _logger.LogInformation("Configuring finished. | Result={ConfiguringResult}", configuringResult.State);

        return !configuringResult.AnyPrinterConfigurationFailed;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
        }

        base.Dispose(disposing);
    }

    #endregion

    #region Methods

    private Task ConfigureIppPrintersAsync()
    {
        // Only IPP-port entries are kept, each reduced to its id and queue name; the sequence is
        // lazy and evaluated when the proxy call enumerates it.
        var ippPrinters = _printers.Where(printer => printer.PortType == PortType.Ipp).Select(ippPrinter => new IppPrinter(ippPrinter.PrinterId, ippPrinter.QueueName));
        return _ippServiceProxy.CallAsync(proxy => proxy.ConfigurePrinters(ippPrinters));
    }

    private async Task UpdateTask(CancellationToken ct)
    {
        while (!_cancellationTokenSource.IsCancellationRequested)
        {
            // The delay comes first, so the first poll happens about 300 ms after start.
            // Cancelling ct makes the delay throw, which also ends the loop.
            await Task.Delay(300, ct);

            var printerConfigurationState = await _printerDriverCoreServiceProxy.CallAsync(x => x.GetStateOfPrintersUpdating(), default, ct);

            Detail = printerConfigurationState.CurrentPrinter;
            // For example, index 2 of 5 printers gives "2/5".
            DetailProgressCounter = $"{printerConfigurationState.CurrentPrinterIndex}/{printerConfigurationState.TotalPrinters}";

            Updated();
        }
    }

    /// <summary>
    /// Produces one PrinterInfo per configured printer, in input order, awaiting each IPP URI
    /// lookup in turn.
    /// </summary>
    private async Task<List<PrinterInfo>> PreparePrintersAsync()
    {
        var printers = new List<PrinterInfo>();

        foreach (var printer in _printers)
        {
            string? queueName = null;
            string? uri = null;
            string? address = null;
            uint? port = null;

            if (printer.PortType == PortType.Ipp)
            {
                // IPP printers get only a URI; address, queue and port stay null.
                uri = (await _ippServiceProxy.CallAsync(proxy => proxy.GetPrinterUri(printer.QueueName))).ToString();
            }
            else
            {
                queueName = printer.QueueName;
                // Non-IPP printers point at a queue on the loopback address, port 515, with a null
                // URI.
                address = "127.0.0.1";
                port = 515u;
            }

            printers.Add(new PrinterInfo
            {
                Name = printer.PrinterName,
                PortInfo = new PortInfo
                {
                    Address = address,
                    PortType = printer.PortType,
                    Queue = queueName,
                    Port = port,
                    Uri = uri
                },
                PrinterDriverInfo = printer.DriverInfo,
                PrinterConfiguration = printer.PrinterConfiguration,
            });
        }
        return printers;
    }

    #endregion
}
