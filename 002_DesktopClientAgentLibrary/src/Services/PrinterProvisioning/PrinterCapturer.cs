/*
 * Captures local printers and uploads them to the print server. Each request is exported through
 * the printer driver core caller proxy. Its driver package is then uploaded, unless a driver with
 * the same hash was already uploaded in this batch. Last, its configuration is uploaded,
 * referencing that package. The public CaptureAsync handles requests in order and stops at the
 * first result that is not Success. Progress goes to the caller's IProgress at each step, with
 * upload percentages computed from the wrapped file stream's reports.
 */
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models.DriverStore;
using Microsoft.Extensions.Logging;
using PrinterDriverCore;
using PrinterDriverCore.Models;
using PrinterDriverCore.Printers;
using Sellerex;
using Sellerex.IO;
using Sellerex.Utils;

namespace DesktopClient.Agent.Library.Services.PrinterProvisioning;

public sealed class PrinterCapturer : IPrinterCapturer
{
    /// <summary>
    /// Maps a driver hash string to the package already uploaded, so later printers sharing that
    /// driver reuse it instead of uploading again; entries are added only after a successful
    /// upload.
    /// </summary>
    private readonly Dictionary<string, Package> _uploadedDrivers = new();

    private readonly ILogger _logger;
    private readonly RestClientApiV3PrintServer _restApiClient;
    private readonly ICallerProxy<IPrinterDriverCoreService> _printerDriverCoreService;

    public PrinterCapturer(
        ILogger<PrinterCapturer> logger,
        ICallerProxy<IPrinterDriverCoreService> printerDriverCoreService,
        RestClientApiV3PrintServer restApiClient)
    {
        _logger = logger;
        _restApiClient = restApiClient;
        _printerDriverCoreService = printerDriverCoreService;
    }

    /// <summary>
    /// Only printers on standard (RAW/LPR) or IPP ports are offered for capture; printers without port info
    /// are dropped.
    /// </summary>
    public async Task<IEnumerable<PrinterInfo>> GetExportablePrinters()
    {
        var printers = await _printerDriverCoreService.CallAsync(proxy => proxy.GetPrinters())
            .ConfigureAwait(false);

        // The null check runs first, so PortType is never read on a missing PortInfo; the result
        // is a lazy LINQ sequence, filtered when the caller enumerates it.
        return printers
            .Where(printer => printer.PortInfo != null && printer.PortInfo.PortType is PortType.Raw or PortType.Lpr or PortType.Ipp);
    }

    public async Task<CaptureResult> CaptureAsync(IEnumerable<PrinterCaptureRequest> printers, IProgress<CaptureProgress> captureProgress)
    {
        // Deduplication spans only one batch: a driver uploaded by an earlier call is uploaded
        // again.
        _uploadedDrivers.Clear();

        // Requests are captured one at a time in input order; printers captured before a failure
        // stay uploaded, since nothing is undone.
        foreach (var printerCaptureRequest in printers)
        {
            var result = await CaptureAsync(printerCaptureRequest, captureProgress)
                .ConfigureAwait(false);

            // With three requests where the second fails to export, the third is never attempted
            // and the returned result names the second.
            if (result.Result != CaptureResultType.Success)
            {
                return result;
            }
        }

        // Also returned for an empty request sequence.
        return new CaptureResult(CaptureResultType.Success);
    }

    private async Task<CaptureResult> CaptureAsync(PrinterCaptureRequest printerCaptureRequest, IProgress<CaptureProgress> captureProgress)
    {
        _logger.LogDebug(
            "Capturing printer driver and its configuration... | Printer={Printer} | DriverModel={DriverModel} | DriverVersion={DriverVersion} | PortUri={PortUri}",
            printerCaptureRequest.PrinterInfo.Name,
            printerCaptureRequest.PrinterInfo.PrinterDriverInfo.Model,
            printerCaptureRequest.PrinterInfo.PrinterDriverInfo.Version,
            printerCaptureRequest.PrinterInfo.PortInfo?.ToUri()
        );

        // Step order matters: export yields the driver hash and files that both uploads need, and
        // the configuration upload needs the Package produced by the driver step.
        var (exportedPrinter, captureResult) = await TryToExportPrinterAsync(printerCaptureRequest, captureProgress)
            .ConfigureAwait(false);
        // A non-null result means export failed and exportedPrinter is null, so the later steps
        // must not run.
        if (captureResult != null)
        {
            return captureResult;
        }

        var (driverMetadata, driverUploadResult) = await TryUploadDriverAsync(captureProgress, printerCaptureRequest, exportedPrinter)
            .ConfigureAwait(false);
        // When this is null, driverMetadata holds either the newly uploaded package or the cached
        // one.
        if (driverUploadResult != null)
        {
            return driverUploadResult;
        }

        // The configuration step always returns a result, Success or a failure, which becomes this
        // printer's outcome.
        return await TryUploadPrinterConfigurationAsync(printerCaptureRequest, driverMetadata, exportedPrinter, captureProgress);
    }

    private async Task<(Package DriverMetadata, CaptureResult? CaptureResult)> TryUploadDriverAsync(IProgress<CaptureProgress> captureProgress, PrinterCaptureRequest printerCaptureRequest, ExportedPrinter exportedPrinter)
    {
        // On a hash hit the cached package is returned with no failure, and the driver upload step
        // is skipped entirely.
        if (_uploadedDrivers.TryGetValue(exportedPrinter.DriverHash.Hash, out var existingPackage))
        {
            _logger.LogDebug("Skipping uploading driver. The identical driver has been already uploaded.");
            return (existingPackage, null);
        }

        // The package type is fixed at PortType.Raw here, whatever the printer's own port type;
        // platform and version come from the local driver info and the hash from the export.
        var driverMetadata = new Package(
            PortType.Raw,
            printerCaptureRequest.PrinterInfo.PrinterDriverInfo.Platform,
            exportedPrinter.DriverHash,
            printerCaptureRequest.PrinterInfo.PrinterDriverInfo.Version
        );

        var captureResult = await TryUploadDriverAsync(printerCaptureRequest, exportedPrinter, driverMetadata, captureProgress)
            .ConfigureAwait(false);

        // driverMetadata is returned even when the upload failed, so callers must check
        // CaptureResult first.
        return (driverMetadata, captureResult);
    }

    private async Task<CaptureResult?> TryUploadDriverAsync(
        PrinterCaptureRequest printerCaptureRequest, ExportedPrinter exportedPrinter, Package package, IProgress<CaptureProgress> captureProgress)
    {
        // The using declaration disposes the TemporaryFile wrapper when this method exits, on both
        // the success and failure paths.
        using var driverFile = new TemporaryFile(exportedPrinter.DriverFile);
        
        _logger.LogDebug("Uploading printer driver...");

        try
        {
            await UploadDriverAsync(printerCaptureRequest, package, captureProgress, driverFile.FullName)
                .ConfigureAwait(false);

            // The hash is cached only after the upload completes, so a failed upload is tried
            // again for the next printer with the same driver.
            _uploadedDrivers.Add(package.Hash.Hash, package);
            
            _logger.LogDebug("Printer driver uploaded.");

            // Null tells the caller the driver step succeeded.
            return null;
        }
        catch (Exception ex)
        {
            // Any exception from the upload, REST or file access, becomes a FailedUploadingDriver
            // result instead of propagating.
            _logger.LogError(ex, "Uploading printer driver failed. | PrinterDriver={@PrinterDriverInfo}", printerCaptureRequest.PrinterInfo.PrinterDriverInfo);

            return new CaptureResult(CaptureResultType.FailedUploadingDriver, printerCaptureRequest, ex);
        }
    }

    private async Task<(ExportedPrinter? ExportedPrinter, CaptureResult? CaptureResult)> TryToExportPrinterAsync(PrinterCaptureRequest printerCaptureRequest, IProgress<CaptureProgress> captureProgress)
    {
        ExportedPrinter? exportedPrinter = null;
        
        _logger.LogDebug("Exporting printer driver and its configuration...");
        // This report carries the default 0 percent and marks the start of the export.
        captureProgress.Report(new CaptureProgress(CaptureState.ExportingPrinter, printerCaptureRequest.PrinterInfo.Name));

        try
        {
            exportedPrinter = await _printerDriverCoreService.CallAsync(proxy => proxy.ExportPrinterAsync(printerCaptureRequest.PrinterInfo))
                .ConfigureAwait(false);
       
            _logger.LogDebug("Printer's driver and its configuration exported.");

            return (exportedPrinter, null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exporting printer failed. | Printer={PrinterName}", printerCaptureRequest.PrinterInfo.Name);

            // A null printer paired with a failure result; CaptureAsync returns before touching
            // the null.
            return (null, new CaptureResult(CaptureResultType.FailedExportingPrinter, printerCaptureRequest, ex));
        }
    }

    private async Task<CaptureResult> TryUploadPrinterConfigurationAsync(
        PrinterCaptureRequest printerCaptureRequest, Package package, ExportedPrinter exportedPrinter, IProgress<CaptureProgress> captureProgress)
    {
        _logger.LogDebug("Uploading printer configuration...");

        using var configurationFile = new TemporaryFile(exportedPrinter.ConfigurationFile);

        // Declared outside the try so the catch can log it; it stays null if building the Capture
        // throws.
        Capture? capture = null;
        
        try
        {
            // PortInfo is dereferenced directly here; if it is null, the exception is caught below
            // and reported as FailedUploadingConfiguration.
            capture = new Capture(
                printerCaptureRequest.ProfileName,
                printerCaptureRequest.PrinterInfo.PrinterDriverInfo.Model,
                printerCaptureRequest.Notes,
                exportedPrinter.ConfigurationHash,
                printerCaptureRequest.PrinterInfo.PortInfo.Queue,
                package
            );

            using var configurationStream = File.Open(configurationFile.FullName, FileMode.Open, FileAccess.Read);

            // Percent is the reported position over the file length, times 100, rounded; for
            // example, 512 of 2048 bytes gives 25.
            var progress = new BasicProgress<long>(progress =>
            {
                var captureProgressReport = new CaptureProgress(CaptureState.UploadingConfiguration, printerCaptureRequest.PrinterInfo.Name, (int)Math.Round((double)progress / configurationStream.Length * 100, 0));
                captureProgress.Report(captureProgressReport);
            });
            
            // The REST upload reads through this wrapper, which drives the callback; the using
            // declarations dispose the wrapper before the file stream.
            using var progressStream = new StreamWithProgress(configurationStream, progress);

            await _restApiClient.UploadPrinterConfiguration(capture, progressStream)
                .ConfigureAwait(false);

            _logger.LogDebug("Printer configuration uploaded.");

            // Success is returned only after the REST call completes without throwing.
            return new CaptureResult(CaptureResultType.Success);
        }
        catch (Exception ex)
        {
            // The @ operator destructures package and capture into the log; capture may be null if
            // construction failed.
            _logger.LogError(ex, "Uploading printer configuration failed. | Package={@Package} | PrinterConfiguration={@PrinterConfiguration}", package, capture);
            
            return new CaptureResult(CaptureResultType.FailedUploadingConfiguration, printerCaptureRequest, ex);
        }
    }

    /// <summary>
    /// Lets callers drop the dedup cache outside a batch; CaptureAsync already clears it when a
    /// batch starts.
    /// </summary>
    public void ClearDriverList()
    {
        _uploadedDrivers.Clear();
    }

    private async Task UploadDriverAsync(
        PrinterCaptureRequest printerCaptureRequest,
        Package driverMetadata,
        IProgress<CaptureProgress> captureProgress,
        string driverFile)
    {
        // The 0 percent report comes before the file is opened, so the state switch is reported
        // even if opening fails.
        captureProgress.Report(new CaptureProgress(CaptureState.UploadingDriver, printerCaptureRequest.PrinterInfo.Name));
        
        using var fs = File.Open(driverFile, FileMode.Open, FileAccess.Read);

        var progress = new BasicProgress<long>(progress =>
        {
            // Same formula as the configuration upload; for example, 3 MB read of a 12 MB driver
            // gives 25.
            var captureProgressReport = new CaptureProgress(CaptureState.UploadingDriver, printerCaptureRequest.PrinterInfo.Name, (int)Math.Round((double)progress / fs.Length * 100, 0));
            captureProgress.Report(captureProgressReport);
        });
        
        using var progressStream = new StreamWithProgress(fs, progress);

        // Exceptions from this call propagate to TryUploadDriverAsync, which turns them into a
        // FailedUploadingDriver result.
        await _restApiClient.UploadDriver(driverMetadata, progressStream)
            .ConfigureAwait(false);
    }
}
