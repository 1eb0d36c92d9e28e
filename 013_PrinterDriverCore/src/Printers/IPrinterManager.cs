/*
 * Declares the contract for listing, adding, removing, reconfiguring and exporting printers, plus
 * setup and health checks; only the export operation returns data asynchronously.
 */
#nullable enable

using System.Collections.Generic;
using System.Threading.Tasks;
using PrinterDriverCore.Models;

namespace PrinterDriverCore.Printers;

internal interface IPrinterManager
{
    IEnumerable<PrinterInfo> GetPrinters();
    IEnumerable<PrinterInfo> GetDriverCorePrinters();
    Task AddPrinterAsync(PrinterInfo printer);
    Task RemovePrinterAsync(PrinterInfo printer);
    Task UpdateConfigurationAsync(PrinterInfo printer);
    Task<ExportedPrinter> ExportPrinterAsync(PrinterInfo printer);
    /// <summary>
    /// The synchronous members return nothing, so implementations report problems only by throwing
    /// or by changing state.
    /// </summary>
    void EnsureHealthyState();
    void Initialize();
}
