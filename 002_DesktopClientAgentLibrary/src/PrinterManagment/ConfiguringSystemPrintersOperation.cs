/*
 * Configures the user's system printers as one agent operation. RunAsync first starts a background
 * loop that polls the printer driver service and copies the printer currently being set up, plus
 * an index/total counter, into the operation's progress fields. It then registers every IPP-port
 * printer with the IPP service and sends one PrinterInfo per printer to the driver service. IPP
 * printers get the URI that the IPP service reports for their queue, and all others point at a
 * queue on the local host. The polling loop runs until Dispose cancels the private token source or
 * the caller's token is cancelled.
 */
using DesktopClient.Agent.Library.Services.Operations;
using DesktopClient.Agent.Library.SessionManagment.Repository;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Service.JobProcessor.Ipp;
using DesktopClient.Service.JobProcessor.Models;
using DesktopClient.Shared.Providers;
using Microsoft.Extensions.Logging;
using PrinterDriverCore;
using PrinterDriverCore.Models;

namespace DesktopClient.Agent.Library.PrinterManagment;

internal sealed class ConfiguringSystemPrintersOperation : Operation
{
    private readonly ILogger _logger;
    private readonly ICallerProxy<IPrinterDriverCoreService> _printerDriverCoreServiceProxy;
    private readonly IEnumerable<PrinterConfigurationInfo> _userPrinters;
    private readonly ITranslationProvider _translationProvider;
    private readonly ICallerProxy<IIppService> _ippServiceProxy;

    public override string Name => "ConfiguringSystemPrinters";

    public override string TranslatedName =>
        _translationProvider.GetTranslation("Operation.ConfiguringPrinters");

    /// <summary>
    /// Only Dispose cancels this source, so it is the stop signal for the polling loop and is
    /// separate from the token passed to RunAsync.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new ();

    public ConfiguringSystemPrintersOperation(
        ILogger<ConfiguringSystemPrintersOperation> logger,
        ITranslationProvider translationProvider,
        ICallerProxy<IPrinterDriverCoreService> printerDriverCoreServiceProxy,
        IEnumerable<PrinterConfigurationInfo> userPrinters,
        ICallerProxy<IIppService> ippServiceProxy)
    {
        _logger = logger;
        _printerDriverCoreServiceProxy = printerDriverCoreServiceProxy;
        _userPrinters = userPrinters;
        _translationProvider = translationProvider;
        _ippServiceProxy = ippServiceProxy;
        // Starts empty and stays so until the first poll sets the counter.
        DetailProgressCounter = string.Empty;
    }

    public override async Task<bool> RunAsync(CancellationToken ct)
    {
        _logger.LogInformation(
            "Configuring printers... | Printers={Printers}",
            _userPrinters.Select(printer => printer.PrinterName));

        // Started without await, so polling runs alongside the configuration calls below rather
        // than blocking them.
        UpdateTask(ct);
        ConfigureIppPrinters();

        var result = await _printerDriverCoreServiceProxy.CallAsync(
            x => x.ConfigureSystemPrinters(PreparePrinters()),
            ct: ct);

        _logger.LogInformation(
            "Configuring finished. | Result={ConfiguringResult}",
            result.State);

        // Success means no printer configuration failed; the logged State is not used for the
        // return value.
        return !result.AnyPrinterConfigurationFailed;
    }

    private void ConfigureIppPrinters()
    {
        var ippPrinters = _userPrinters
            .Where(printer => printer.PortType == PortType.Ipp)
            .Select(ippPrinter =>
                new IppPrinter(ippPrinter.PrinterId, ippPrinter.QueueName));

        // Registering the IPP queues here comes before the driver request, whose printer list asks
        // the IPP service for each queue's URI.
        _ippServiceProxy.Call(proxy => proxy.ConfigurePrinters(ippPrinters));
    }

    private async Task UpdateTask(CancellationToken ct)
    {
        while (!_cancellationTokenSource.IsCancellationRequested)
        {
            // The delay comes before each poll, so the first progress update arrives about 300 ms
            // after start.
            await Task.Delay(300, ct);

            var printerInfo =
                await _printerDriverCoreServiceProxy.CallAsync(
                    x => x.GetStateOfPrintersUpdating(), ct: ct);

            Detail = printerInfo.CurrentPrinter;
            // For example, the second of five printers gives "2/5".
            DetailProgressCounter = $"{printerInfo.CurrentPrinterIndex}/{printerInfo.TotalPrinters}";

            Updated();
        }
    }

    private IEnumerable<PrinterInfo> PreparePrinters() =>
        _userPrinters.Select(printer =>
        {
            string? queue = null;
            string? uri = null;
            string? address = null;
            uint? port = null;

            // IPP printers carry only a URI and leave queue, address and port null; every other
            // port type gets a local queue, address and port with a null URI.
            if (printer.PortType == PortType.Ipp)
            {
                uri = _ippServiceProxy.Call(proxy => proxy.GetPrinterUri(printer.QueueName))
                    .ToString();
            }
            else
            {
                queue = printer.QueueName;
                address = "127.0.0.1";
                port = 515;
            }

            return new PrinterInfo
            {
                Name = printer.PrinterName,
                PortInfo = new PortInfo
                {
                    Address = address,
                    PortType = printer.PortType,
                    Queue = queue,
                    Port = port,
                    Uri = uri
                },
                PrinterDriverInfo = printer.DriverInfo,
                PrinterConfiguration = printer.PrinterConfiguration
            };
        });

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Cancelling before disposing ends the loop at its next IsCancellationRequested check.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
        }

        base.Dispose(disposing);
    }
}
