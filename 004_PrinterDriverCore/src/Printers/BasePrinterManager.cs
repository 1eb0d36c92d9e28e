/*
 * Shared base for platform printer managers. Subclasses only list installed printers. Export
 * checks that the printer is installed and exports its driver folder and configuration into
 * temporary locations. It hashes both and packs each into a tar.gz whose path is returned; the
 * caller owns those files. Updating a configuration defaults to the injected configuration
 * manager's import.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using PrinterDriverCore.Drivers;
using PrinterDriverCore.Models;
using Sellerex.Algorithm;
using Sellerex.Compression;
using Sellerex.Extensions;
using Sellerex.IO;
using Sellerex.Storage;

namespace PrinterDriverCore.Printers;

internal abstract class BasePrinterManager
{
    protected IConfigurationManager ConfigurationManager;
    protected IDriverManager DriverManager { get; }
    protected ITemporaryStorage TemporaryStorage { get; }
    protected ILogger Logger { get; }

    protected BasePrinterManager(ILogger logger, ITemporaryStorage temporaryStorage, IDriverManager driverManager,
        IConfigurationManager configurationManager)
    {
        Logger = logger;
        TemporaryStorage = temporaryStorage;
        DriverManager = driverManager;
        ConfigurationManager = configurationManager;
    }

    public abstract IEnumerable<PrinterInfo> GetPrinters();

    public async Task<ExportedPrinter> ExportPrinterAsync(PrinterInfo printerInfo)
    {
        // Lookup by Name confirms the printer is installed. The driver export uses the found
        // printer's driver info, while the configuration export uses the passed-in info.
        var printer = GetPrinters().FirstOrDefault(x => x.Name == printerInfo.Name);
        if (printer == null)
        {
            throw new PrinterNotFoundException();
        }

        // The unpacked driver folder and configuration are deleted when the method returns; only
        // the archives outlive it.
        using var driverFolder = await ExportDriverAsync(printerInfo, printer).ConfigureAwait(false);

        using var configuration = ConfigurationManager.ExportConfiguration(printerInfo);
        using var hashAlgorithm = SHA256.Create();
        // Hashes are taken from the unpacked content, not from the archives, and one SHA256
        // instance serves both.
        var configurationHash = configuration.CalculateHash(hashAlgorithm);
        var driverFolderHash = driverFolder.CalculateHash(hashAlgorithm);

        var (driverArchive, configurationArchive) =
            await CompressDriverAndConfigurationAsync(printerInfo, driverFolder, configuration);
        return new ExportedPrinter(driverArchive, driverFolderHash, configurationArchive, configurationHash);
    }

    private async Task<TemporaryDirectory> ExportDriverAsync(PrinterInfo printerInfo, PrinterInfo printer)
    {
        // On failure the directory is disposed before rethrowing, so no temporary folder is left
        // behind.
        var temporaryDirectory = new TemporaryDirectory();
        try
        {
            Logger.LogDebug("Exporting printer driver... | Printer={Printer}", printerInfo.Name);
            await DriverManager.ExportDriverAsync(printer.PrinterDriverInfo, temporaryDirectory.FullName)
                .ConfigureAwait(false);
            Logger.LogDebug("Printer driver exported. | Printer={Printer}", printerInfo.Name);
            return temporaryDirectory;
        }
        catch
        {
            temporaryDirectory.Dispose();
            throw;
        }
    }

    private async Task<(string DriverArchive, string ConfigurationArchive)> CompressDriverAndConfigurationAsync(
        PrinterInfo printerInfo, TemporaryDirectory driverFolder, TemporaryFileSystemEntry configuration)
    {
        // The nested try/finally blocks delete both archive files if any later step throws.
        var driverArchiveFile = new TemporaryFile(TemporaryStorage.GetTempPath());
        try
        {
            var configurationArchiveFile = new TemporaryFile(TemporaryStorage.GetTempPath());
            try
            {
                Logger.LogDebug("Compressing printer driver and its configuration... | Printer={Printer}",
                    printerInfo.Name);
                // The exported configuration can be one file or a directory, and each is archived
                // by its matching helper.
                if (configuration is TemporaryFile)
                {
                    await Utils.CreateTarGzFromFileAsync(configuration.FullName,
                        configurationArchiveFile.FullName);
                }
                else
                {
                    await Utils.CreateTarGzFromDirectoryAsnyc(configuration.FullName,
                        configurationArchiveFile.FullName);
                }

                await Utils.CreateTarGzFromDirectoryAsnyc(driverFolder.FullName, driverArchiveFile.FullName);
                Logger.LogDebug("Printer driver and its configuration compressed. | Printer={Printer}",
                    printerInfo.Name);
                
                // Deletion is cancelled only after both archives exist, so the finally blocks keep
                // them and the caller owns the returned paths.
                driverArchiveFile.CancelDeleteOnDispose();
                configurationArchiveFile.CancelDeleteOnDispose();

                return (driverArchiveFile.FullName, configurationArchiveFile.FullName);
            }
            finally
            {
                configurationArchiveFile.Dispose();
            }
        }
        finally
        {
            driverArchiveFile.Dispose();
        }
    }

    /// <summary>
    /// Virtual so subclasses can change or extend the update; the default just imports through the
    /// configuration manager.
    /// </summary>
    public virtual Task UpdateConfigurationAsync(PrinterInfo printer)
    {
        return ConfigurationManager.ImportConfigurationAsync(printer);
    }
}
