/*
 * Interface that extends IStartableService and adds one method taking a set of IPP printer models.
 */
using System.Collections.Generic;
using DesktopClient.Service.JobProcessor.Models;
using Sellerex.Async;

namespace DesktopClient.Service.JobProcessor
{
    public interface IJobProcessorManager : IStartableService
    {
	    void ConfigureIppPrinters(IEnumerable<IppPrinter> ippPrinters);
	}
}
