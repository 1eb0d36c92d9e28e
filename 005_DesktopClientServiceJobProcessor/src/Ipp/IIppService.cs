/*
 * Interface for applying a set of IPP printers and for building a printer URI from a printer name.
 */
using System;
using System.Collections.Generic;
using DesktopClient.Service.JobProcessor.Models;

namespace DesktopClient.Service.JobProcessor.Ipp
{
    public interface IIppService
    {
		void ConfigurePrinters(IEnumerable<IppPrinter> printers);

		Uri GetPrinterUri(string printerName);
	}
}
