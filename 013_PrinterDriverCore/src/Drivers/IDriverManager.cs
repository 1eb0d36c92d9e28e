/*
 * Contract for installing a printer's driver when it is needed and for exporting that driver to a
 * target path.
 */
using PrinterDriverCore.Models;

namespace PrinterDriverCore.Drivers;

internal interface IDriverManager
{
	Task EnsureInstalledPrinterDriverAsync(PrinterDriverInfo printerDriverInfo);

	Task ExportDriverAsync(PrinterDriverInfo printerDriverInfo, string exportTo);
}
