/*
 * Contract for exporting one printer asynchronously into an ExportedPrinter result.
 */
using PrinterDriverCore.Models;
using PrinterDriverCore.Printers;

namespace PrinterDriverCore;

internal interface IPrinterExporter
{
	Task<ExportedPrinter> ExportPrinterAsync(PrinterInfo printer);
}
