/*
 * Holds the list of IPP printers in secure JSON storage under the "JobProcessor:IppPrinters" key.
 * SavePrinters replaces the held value and then calls Persist to write it out.
 */
using DesktopClient.Service.JobProcessor.Ipp;
using DesktopClient.Service.JobProcessor.Models;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using Sellerex.Storage;

namespace DesktopClient.Service.PrinterDriverCore;

internal class IppPrintersStorage : ScopedSecureStorage<IEnumerable<IppPrinter>>, IIppPrintersStorage
{
    public IppPrintersStorage(ILogger<IppPrintersStorage> logger, SecureJsonStorage secureJsonStorage)
        : base(logger, secureJsonStorage, "JobProcessor:IppPrinters", null)
    {
    }

    public void SavePrinters(IEnumerable<IppPrinter> printers)
    {
        Value = printers;
        Persist();
    }
}
