/*
 * Makes sure a Windows printer driver of a given model and version is present, and can copy an
 * installed driver's files elsewhere. Installation tries three sources in order. First comes an
 * already installed driver matching both model and version, which means nothing is done. Next
 * comes a driver found in the local driver packages repository. Last comes a package downloaded
 * from the driver store, searched for a suitable INF file. If the downloaded package holds no such
 * INF, PrinterDriverNotFoundException is thrown.
 */
using DesktopClient.Interop.Windows.Spooler;
using Microsoft.Extensions.Logging;
using PrinterDriverCore.Drivers;
using PrinterDriverCore.Extensions;
using PrinterDriverCore.Models;
using System.Runtime.Versioning;
using Sellerex.Extensions;

namespace PrinterDriverCore.Windows;

[SupportedOSPlatform("windows")]
internal class DriverManager : IDriverManager
{
    private readonly ILogger<DriverManager> _logger;
    private readonly PrintersDriversModelRepository _driversRepository;
    private readonly DriverStoreRepository _driverStoreRepository;
    private readonly IDriversApi _driversApi;

    public DriverManager(
        ILogger<DriverManager> logger,
        PrintersDriversModelRepository driversRepository,
        DriverStoreRepository driverStoreRepository,
        IDriversApi driversApi)
    {
        _logger = logger;
        _driversRepository = driversRepository;
        _driverStoreRepository = driverStoreRepository;
        _driversApi = driversApi;
    }

    private PrinterDriverInfo[] GetInstalledPrinterDrivers()
        => _driversApi.EnumPrinterDrivers().ToPrinterDriverInfo();
    
    public async Task EnsureInstalledPrinterDriverAsync(PrinterDriverInfo printerDriverInfo)
    {
        _logger.LogDebug("Ensuring the printer driver is installed for the printer. | DriverName={DriverName} | Version={Version}", printerDriverInfo.Model, printerDriverInfo.Version);
        var installedDrivers = GetInstalledPrinterDrivers();
        // Both model and version must match. An installed driver of the same model but another
        // version does not count and leads on to the fallbacks.
        var isDriverInstalled = installedDrivers.Any(x => x.Model == printerDriverInfo.Model
                                                               && x.Version == printerDriverInfo.Version);
        if (isDriverInstalled)
        {
            _logger.LogDebug("Printer driver already exists skipping installation. | DriverName={DriverName} | Version={DriverVersion}", printerDriverInfo.Model, printerDriverInfo.Version);
            return;
        }
        
        // Fallback to package drivers
        if (_driversRepository.TryToGetPrinterDriverInfo(printerDriverInfo.Model, printerDriverInfo.Version, out var packageDriverInfo))
        {
            _logger.LogDebug("Printer driver found in the system drivers packages, creating printer driver... | DriverName={DriverName} | Version={DriverVersion}", packageDriverInfo!.Model, packageDriverInfo.Version);
            // Installs from the package's setup file and returns, so no download happens.
            _driversApi.InstallPrinterDriver(packageDriverInfo.SetupFile, packageDriverInfo.Model);
            _logger.LogInformation("Printer driver created. | DriverName={DriverName} | Version={DriverVersion}", packageDriverInfo.Model, packageDriverInfo.Version);
            return;
        }
        
        await DownloadAndInstallDriver(printerDriverInfo);
    }
    
    private async Task DownloadAndInstallDriver(PrinterDriverInfo printerDriverInfo)
    {
        _logger.LogDebug("Printer driver not found in the system drivers packages, going to download it... | DriverName={DriverName} | Version={DriverVersion}", printerDriverInfo.Model, printerDriverInfo.Version);
        var driverDirectory = await _driverStoreRepository.GetDriverAsync(printerDriverInfo);
        _logger.LogDebug("Drivers downloaded, verify required model is present... | DriverName={DriverName} | DriverDirectory={DriverDirectory}", printerDriverInfo.Model, driverDirectory);
        FindAndInstallPrinterDriver(printerDriverInfo, driverDirectory);
    }

    private void FindAndInstallPrinterDriver(PrinterDriverInfo printerDriverInfo, string driverDirectory)
    {
        // Searches every subfolder of the downloaded package, and the first INF that passes both
        // checks is used.
        foreach (var infPath in Directory.EnumerateFiles(driverDirectory, "*.inf", SearchOption.AllDirectories))
        {
            var infParser = new PrinterInfModelParser(infPath);
            // An INF is skipped unless its class GUID is the printer class and it lists the model
            // for the current environment. For example, a package with a non-printer INF and a
            // printer INF for the model installs from the printer INF.
            if (infParser.ClassGuid != WellKnownInfClassGuid.PrinterGuid || !infParser.ContainsModelForCurrentEnvironment(printerDriverInfo.Model))
            {
                continue;
            }

            _logger.LogDebug("Model found... | DriverName={DriverName} | InfFile={InfFile} | DriverDirectory={DriverDirectory}", printerDriverInfo.Model, infPath, driverDirectory);
            _driversApi.InstallPrinterDriver(infPath, printerDriverInfo.Model);
            _logger.LogInformation("Printer driver installed | DriverName={DriverName}", printerDriverInfo.Model);
            return;
        }
        
        // Reached only when no INF passed both checks.
        throw new PrinterDriverNotFoundException($"Printer model was not found inside the downloaded zip driver package | DriverName={printerDriverInfo.Model}");
    }

    public Task ExportDriverAsync(PrinterDriverInfo printerDriverInfo, string exportTo)
    {
        // Only the model is matched here, not the version. If several installed drivers share the
        // model, the first one listed is exported.
        var installedDriver = GetInstalledPrinterDrivers().FirstOrDefault(x => x.Model == printerDriverInfo.Model);
        if (installedDriver is null)
            throw new PrinterDriverNotFoundException(printerDriverInfo.Model);

        var installedDriverSetupFile = new FileInfo(installedDriver.SetupFile);
        // Copies the whole folder that holds the installed driver's setup file, not just the setup
        // file.
        installedDriverSetupFile.Directory!.CopyTo(exportTo, true);
        // The work is synchronous, and a completed task is returned to meet the async interface.
        return Task.CompletedTask;
    }
}
