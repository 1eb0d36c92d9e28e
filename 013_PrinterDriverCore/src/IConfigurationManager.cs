/*
 * Contract to import a printer's configuration or export it to a temporary entry.
 */
using PrinterDriverCore.Models;
using Sellerex.IO;

namespace PrinterDriverCore;

internal interface IConfigurationManager
{
	Task ImportConfigurationAsync(PrinterInfo printer);

	TemporaryFileSystemEntry ExportConfiguration(PrinterInfo printer);
}
