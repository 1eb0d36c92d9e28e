/*
 * Startable service contract to list printers, apply a set of printers and report configuration
 * progress.
 */
using PrinterDriverCore.Models;
using Sellerex.Async;

namespace PrinterDriverCore;

public interface IPrinterDriverCore : IStartableService
{
	Task<ConfiguredPrinterResult> ConfigureSystemPrinters(IEnumerable<PrinterInfo> printers);
	IEnumerable<PrinterInfo> GetPrinters();
	ConfiguredPrinterResult GetStateOfPrintersUpdating();
}
