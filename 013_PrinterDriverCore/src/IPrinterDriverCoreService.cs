/*
 * Service contract to list printers, configure a given set of them, export a single printer and
 * report the progress of an update.
 */
using PrinterDriverCore.Models;
using PrinterDriverCore.Printers;

namespace PrinterDriverCore;

public interface IPrinterDriverCoreService
{
	IEnumerable<PrinterInfo> GetPrinters();
	Task<ConfiguredPrinterResult> ConfigureSystemPrinters(IEnumerable<PrinterInfo> printersInfos);
	Task<ExportedPrinter> ExportPrinterAsync(PrinterInfo printerInfo);

	public ConfiguredPrinterResult GetStateOfPrintersUpdating();
}
