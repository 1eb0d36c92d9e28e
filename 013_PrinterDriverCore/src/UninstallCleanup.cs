/*
 * On uninstall, lists the printers the printer manager reports as its own and removes them one by
 * one. If listing fails, the error is logged and nothing is removed. A failed removal is logged
 * and the next printer is still tried.
 */
using Printers = PrinterDriverCore.Printers;
using Microsoft.Extensions.Logging;
using Sellerex;

namespace PrinterDriverCore;

internal class UninstallCleanup : IUninstallCleanup
{
    private readonly ILogger<UninstallCleanup> _logger;
    private readonly Printers.IPrinterManager _printerManager;

    public string Name => "Printers cleaner";

    public UninstallCleanup(
        ILogger<UninstallCleanup> logger,
        Printers.IPrinterManager printerManager)
    {
        _logger = logger;
        _printerManager = printerManager;
    }

    public async Task CleanUpAsync(CancellationToken cancellationToken)
    {
        IEnumerable<Models.PrinterInfo> systemPrinters;
        try
        {
            systemPrinters = _printerManager.GetDriverCorePrinters();
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to get printer created by the client.");
            return;
        }
        
        foreach (var printer in systemPrinters)
        {
            // Each removal is awaited before the next starts, and CleanUpPrinterAsync never
            // throws, so one failure cannot stop the loop.
            await CleanUpPrinterAsync(printer);
        }
    }

    private async Task CleanUpPrinterAsync(Models.PrinterInfo printer)
    {
        try
        {
            await _printerManager.RemovePrinterAsync(printer);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Printer cannot be removed. | Printer={Printer}", printer.Name);
        }
    }
}
