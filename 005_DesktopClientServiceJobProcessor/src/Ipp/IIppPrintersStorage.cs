/*
 * Interface for persisting a collection of IPP printer models through a single save method.
 */
using System.Collections.Generic;
using DesktopClient.Service.JobProcessor.Models;

namespace DesktopClient.Service.JobProcessor.Ipp
{
    public interface IIppPrintersStorage
    {
	    void SavePrinters(IEnumerable<IppPrinter> printers);
	}
}
