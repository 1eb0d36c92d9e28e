/*
 * Captures installed printers and uploads each one's driver package and configuration to the print
 * server's REST API. The public CaptureAsync handles the requests in order. For each printer it
 * exports through the driver-core service proxy, uploads the driver unless one with the same hash
 * was already uploaded in this batch, then uploads the configuration linked to that driver
 * package. The first failing step ends the whole batch, and its CaptureResult is returned. The
 * shared state is the _uploadedDrivers cache, which is cleared when each batch starts, so
 * duplicate drivers are skipped only within a single call.
 */
using Sellerex.Utils;
using Sellerex.IO;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Shared.RestApi.Models.DriverStore;
using DesktopClient.Shared.RestApi;
using Microsoft.Extensions.Logging;
using PrinterDriverCore;
using PrinterDriverCore.Models;
using PrinterDriverCore.Printers;

namespace DesktopClient.Agent.Library.PrinterManagment
{
    /// <summary>
    /// Stage named in each progress report. Export reports only 0, the driver upload reports 0 and
    /// then percentages, and the configuration upload reports only percentages.
    /// </summary>
    public enum CaptureState
    {
        ExportingPrinter,
        UploadingDriver,
        UploadingConfiguration
    }

    /// <summary>
    /// Outcome of a capture; any value other than Success stops the batch at the printer that
    /// produced it.
    /// </summary>
    public enum CaptureResultType
    {
        Success,
        FailedExportingPrinter,
        FailedUploadingDriver,
        FailedUploadingConfiguration
    }

    public interface IPrinterCapturer
    {
        Task<IEnumerable<PrinterInfo>> GetExportablePrinters();

        Task<CaptureResult> CaptureAsync(IEnumerable<PrinterCaptureRequest> printers,
            IProgress<CaptureProgress> captureProgress);
    }

    public sealed class PrinterCapturer : IPrinterCapturer
    {
        private readonly ILogger _logger;
        private readonly RestClientApiV3PrintServer _restApiClient;
        private readonly ICallerProxy<IPrinterDriverCoreService> _printerDriverCoreService;

        /// <summary>
        /// Driver packages uploaded in the current batch, keyed by driver hash string, so printers
        /// that share a driver reuse one package instead of uploading it again.
        /// </summary>
        private readonly Dictionary<string, Package> _uploadedDrivers = new();

        public PrinterCapturer(
            ILogger<PrinterCapturer> logger,
            ICallerProxy<IPrinterDriverCoreService> printerDriverCoreService,
            RestClientApiV3PrintServer restApiClient)
        {
            _logger = logger;
            _restApiClient = restApiClient;
            _printerDriverCoreService = printerDriverCoreService;
        }

        public async Task<IEnumerable<PrinterInfo>> GetExportablePrinters()
        {
            // Only printers whose PortInfo is set and whose port is Auto or USB count as
            // exportable. The proxy's list is awaited first; the Where filter then runs lazily
            // when the result is enumerated.
            return (await _printerDriverCoreService.CallAsync(proxy => proxy.GetPrinters())
                    .ConfigureAwait(false))
                .Where(printer => printer.PortInfo != null &&
                                  (printer.PortInfo.PortType == PortType.Auto ||
                                   printer.PortInfo.PortType == PortType.Usb));
        }

        public async Task<CaptureResult> CaptureAsync(IEnumerable<PrinterCaptureRequest> printers,
            IProgress<CaptureProgress> captureProgress)
        {
            // Because the cache is cleared here, a driver uploaded by an earlier call is uploaded
            // again in this batch.
            _uploadedDrivers.Clear();

            foreach (var printerCaptureRequest in printers)
            {
                var result = await CaptureAsync(printerCaptureRequest, captureProgress).ConfigureAwait(false);
                // Example: with three requests where the second fails at the driver upload, the
                // first printer stays captured, the third is never tried, and the second's
                // FailedUploadingDriver result is returned. Nothing done earlier is undone.
                if (result.Result != CaptureResultType.Success)
                {
                    // Return on error.
                    return result;
                }
            }

            return new CaptureResult(CaptureResultType.Success);
        }

        /// <summary>
        /// Runs export, driver and configuration in order. The first two helpers return a null
        /// CaptureResult on success and a failure result otherwise, so a non-null result ends this
        /// printer.
        /// </summary>
        private async Task<CaptureResult> CaptureAsync(PrinterCaptureRequest printerCaptureRequest,
            IProgress<CaptureProgress> captureProgress)
        {
            _logger.LogDebug(
                "Capturing printer driver and its configuration... | Printer={Printer} | DriverModel={DriverModel} | DriverVersion={DriverVersion} | PortUri={PortUri}",
                printerCaptureRequest.PrinterInfo.Name, printerCaptureRequest.PrinterInfo.PrinterDriverInfo.Model,
                printerCaptureRequest.PrinterInfo.PrinterDriverInfo.Version, printerCaptureRequest.PrinterInfo.PortInfo?.ToUri());

            var (exportedPrinter, exportedCaptureResult) = await TryToExportPrinterAsync(printerCaptureRequest, captureProgress).ConfigureAwait(false);
            if (exportedCaptureResult != null)
            {
                return exportedCaptureResult;
            }

            // A null export result means the export call returned without throwing, so
            // exportedPrinter is taken as set.
            var (driverMetadata, captureResult) = await TryUploadDriverAsync(captureProgress, printerCaptureRequest, exportedPrinter!).ConfigureAwait(false);
            if (captureResult != null)
            {
                return captureResult;
            }

            // The configuration step returns Success rather than null, so its result is this
            // printer's final result.
            return await TryUploadPrinterConfigurationAsync(printerCaptureRequest, driverMetadata, exportedPrinter!, captureProgress);
        }

        /// <summary>
        /// On a cache hit, the cached package is returned with a null result, and no
        /// UploadingDriver progress is reported for this printer. On a miss, a new package is built
        /// with PortType.Auto whatever the printer's port is, using the platform and version from
        /// the driver info and the hash from the export.
        /// </summary>
        private async Task<(Package driverPackage, CaptureResult? captureResult)> TryUploadDriverAsync(
            IProgress<CaptureProgress> captureProgress, PrinterCaptureRequest printerCaptureRequest, ExportedPrinter exportedPrinter)
        {
            if (_uploadedDrivers.TryGetValue(exportedPrinter.DriverHash!.Hash, out var driverPackage))
            {
                _logger.LogDebug("Skipping uploading driver. The identical driver has been already uploaded.");

                return (driverPackage, default);
            }

            driverPackage = new Package(PortType.Auto, 
                printerCaptureRequest.PrinterInfo.PrinterDriverInfo.Platform,
                exportedPrinter.DriverHash,
                printerCaptureRequest.PrinterInfo.PrinterDriverInfo.Version);

            var captureResult = await TryUploadDriverAsync(printerCaptureRequest, exportedPrinter, driverPackage, captureProgress)
                .ConfigureAwait(false);

            return (driverPackage, captureResult);
        }

        /// <summary>
        /// The TemporaryFile wrapper around the exported driver file is disposed when this method
        /// ends, on success and on failure alike.
        /// </summary>
        private async Task<CaptureResult?> TryUploadDriverAsync(PrinterCaptureRequest printerCaptureRequest, ExportedPrinter exportedPrinter, Package package, IProgress<CaptureProgress> captureProgress)
        {
            using var driverFile = new TemporaryFile(exportedPrinter.DriverFile);

            _logger.LogDebug("Uploading printer driver...");

            try
            {
                await UploadDriverAsync(printerCaptureRequest, package, captureProgress, driverFile.FullName).ConfigureAwait(false);

                // Cached only after the upload completes without throwing, so a failed driver is
                // tried again by the next printer that needs it.
                _uploadedDrivers.Add(package.Hash.Hash, package);

                _logger.LogDebug("Printer driver uploaded.");

                return default;
            }
            catch (Exception exception)
            {
                // Any exception from the upload, including one thrown by the progress callback,
                // becomes FailedUploadingDriver carrying the request and the exception.
                _logger.LogError(exception,
                    "Uploading printer driver failed. | PrinterDriver={@PrinterDriverInfo}",
                    printerCaptureRequest.PrinterInfo.PrinterDriverInfo);

                return new CaptureResult(CaptureResultType.FailedUploadingDriver,
                    printerCaptureRequest, exception);
            }
        }

        /// <summary>
        /// Reports ExportingPrinter at 0 before the call, and nothing more for this stage. Any
        /// exception from the proxy is logged and returned as FailedExportingPrinter with a null
        /// printer.
        /// </summary>
        private async Task<(ExportedPrinter?, CaptureResult?)>TryToExportPrinterAsync(PrinterCaptureRequest printerCaptureRequest, IProgress<CaptureProgress> captureProgress)
        {
            ExportedPrinter? exportedPrinter = null;

            _logger.LogDebug("Exporting printer driver and its configuration...");

            captureProgress.Report(new CaptureProgress(CaptureState.ExportingPrinter,
                printerCaptureRequest.PrinterInfo.Name, 0));

            try
            {
                exportedPrinter = await _printerDriverCoreService
                    .CallAsync(proxy => proxy.ExportPrinterAsync(printerCaptureRequest.PrinterInfo))
                    .ConfigureAwait(false);

                _logger.LogDebug("Printer's driver and its configuration exported.");

                return new ValueTuple<ExportedPrinter?, CaptureResult?>(exportedPrinter, default);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Exporting printer failed. | Printer={PrinterName}",
                    printerCaptureRequest.PrinterInfo.Name);

                return new ValueTuple<ExportedPrinter?, CaptureResult?>(null, 
                    new CaptureResult(CaptureResultType.FailedExportingPrinter,
                    printerCaptureRequest, exception));
            }
        }
        
        /// <summary>
        /// Builds a Capture from the profile name, driver model, notes, configuration hash, the
        /// port's queue and the driver package. It then streams the exported configuration file to
        /// the server with progress. If PortInfo is null, reading Queue throws, and the failure is
        /// reported as FailedUploadingConfiguration.
        /// </summary>
        private async Task<CaptureResult?> TryUploadPrinterConfigurationAsync(PrinterCaptureRequest printerCaptureRequest,
            Package? package, ExportedPrinter exportedPrinter, IProgress<CaptureProgress> captureProgress)
        {
            _logger.LogDebug("Uploading printer configuration...");

            using var configurationFile = new TemporaryFile(exportedPrinter.ConfigurationFile);

            // Declared outside the try so the catch can log whatever was built; it stays null if
            // the constructor itself threw.
            Capture? printerConfiguration = null;
            try
            {
                printerConfiguration = new Capture(
                    printerCaptureRequest.ProfileName,
                    printerCaptureRequest.PrinterInfo.PrinterDriverInfo.Model,
                    printerCaptureRequest.Notes,
                    exportedPrinter.ConfigurationHash!,
                    printerCaptureRequest.PrinterInfo.PortInfo!.Queue,
                    package);

                await using var fs = new FileStream(configurationFile.FullName, FileMode.Open, FileAccess.Read);
                var progress =
                    new BasicProgress<long>(progress =>
                    {
                        // The reported count is divided by the file length and rounded with
                        // Math.Round's default to-even midpoint rule. For example, 512 of 2048
                        // gives 25, and 12.5 percent becomes 12.
                        var captureProgressArg = new CaptureProgress(CaptureState.UploadingConfiguration,
                            printerCaptureRequest.PrinterInfo.Name,
                            (int)Math.Round((double)progress / fs.Length * 100, 0));

                        captureProgress.Report(captureProgressArg);
                    });

                using var progressStream = new StreamWithProgress(fs, progress);

                // Progress is reported as the upload reads from the wrapping stream, not once at
                // the end.
                await _restApiClient.UploadPrinterConfiguration(printerConfiguration, progressStream).ConfigureAwait(false);

                _logger.LogDebug("Printer configuration uploaded.");

                return new CaptureResult(CaptureResultType.Success);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception,
                    "Uploading printer configuration failed. | Package={@Package} | PrinterConfiguration={@PrinterConfiguration}",
                    package, printerConfiguration);

                return new CaptureResult(CaptureResultType.FailedUploadingConfiguration,
                    printerCaptureRequest, exception);
            }
        }

        /// <summary>
        /// Empties the same cache that CaptureAsync clears at the start of each batch.
        /// </summary>
        public void ClearDriverList()
        {
            _uploadedDrivers.Clear();
        }

        /// <summary>
        /// Reports UploadingDriver at 0, then one percentage per progress callback. Exceptions
        /// propagate to the caller, which turns them into FailedUploadingDriver.
        /// </summary>
        private async Task UploadDriverAsync(PrinterCaptureRequest printerCaptureRequest,
            Package driverMetadata,
            IProgress<CaptureProgress> captureProgress,
            string driverFile)
        {
            captureProgress.Report(new CaptureProgress(CaptureState.UploadingDriver,
                printerCaptureRequest.PrinterInfo.Name, 0));

            await using var fs = new FileStream(driverFile, FileMode.Open, FileAccess.Read);
            var progress = new BasicProgress<long>(progress => {
                var captureProgressArg = new CaptureProgress(CaptureState.UploadingDriver,
                    printerCaptureRequest.PrinterInfo.Name,
                    (int)Math.Round((double)progress / fs.Length * 100, 0));

                captureProgress.Report(captureProgressArg);
            });

            await using var progressStream = new StreamWithProgress(fs, progress);

            // The stream wrapper feeds the progress callback while the REST client reads it.
            await _restApiClient.UploadDriver(driverMetadata, progressStream).ConfigureAwait(false);
        }
    }
}
