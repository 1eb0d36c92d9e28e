/*
 * Moves Windows printer settings between printers and files through the print UI API. Export
 * writes a printer's settings to a new temporary file and hands that file to the caller. Import
 * gets the settings file for the printer's configuration hash from the driver store, which may
 * download it. It imports the file into the printer and then updates the printer's attributes.
 */
using DesktopClient.Interop.Windows;
using DesktopClient.Interop.Windows.Spooler;
using Microsoft.Extensions.Logging;
using Vanara.PInvoke;
using Sellerex.IO;
using PrinterDriverCore.Models;
using System.Runtime.Versioning;

namespace PrinterDriverCore.Windows;

[SupportedOSPlatform("windows")]
internal class ConfigurationManager : IConfigurationManager
{
    private readonly ILogger<ConfigurationManager> _logger;
    private readonly DriverStoreRepository _driverStoreRepository;
    private readonly IPrintersApi _printersApi;
    private readonly IPrintUiApi _printUiApi;
    
    public ConfigurationManager(
        ILogger<ConfigurationManager> logger,
        DriverStoreRepository driverStoreRepository,
        IPrintersApi printersApi,
        IPrintUiApi printUiApi)
    {
        _logger = logger;
        _driverStoreRepository = driverStoreRepository;
        _printersApi = printersApi;
        _printUiApi = printUiApi;
    }

    public TemporaryFileSystemEntry ExportConfiguration(PrinterInfo printer)
    {
        var temporaryFile = new TemporaryFile();

        try
        {
            _printUiApi.ExportSettings(printer.Name, temporaryFile.FullName, _logger);
            // On success the caller owns the temporary file and must dispose it.
            return temporaryFile;
        }
        catch
        {
            // On failure the half-written file is disposed before the exception is rethrown, so
            // the caller gets no file to clean up.
            temporaryFile.Dispose();
            throw;
        }
    }

    public async Task ImportConfigurationAsync(PrinterInfo printer)
    {
        var configurationPath = await _driverStoreRepository.GetConfigurationAsync(printer.PrinterConfiguration);
        // The settings import happens before the UpdatePrinter call, so that attribute update is
        // the last change made to the printer.
        _printUiApi.ImportSettings(printer.Name, configurationPath, _logger);
        _printersApi.UpdatePrinter(
            printer.Name, 
            WellKnownAttributes.RequiredAttributes,
            WinSpool.PRINTER_ATTRIBUTE.PRINTER_ATTRIBUTE_SHARED,
            null);
    }
}
