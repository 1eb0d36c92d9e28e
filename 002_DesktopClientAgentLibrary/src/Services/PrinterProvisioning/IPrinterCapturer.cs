/*
 * Lists exportable printers, then captures the requested ones. Progress is reported through
 * IProgress of CaptureProgress, and the call ends in a CaptureResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinterDriverCore.Models;
using System;

namespace DesktopClient.Agent.Library.Services.PrinterProvisioning;

public interface IPrinterCapturer
{
    Task<IEnumerable<PrinterInfo>> GetExportablePrinters();
    Task<CaptureResult> CaptureAsync(IEnumerable<PrinterCaptureRequest> printers, IProgress<CaptureProgress> captureProgress);
}
