/*
 * Base for printer managers that export a printer as two tar.gz archives and re-apply
 * configurations. ExportPrinterAsync finds the printer by name among GetPrinters, has the driver
 * manager export its driver into a temporary directory and has the configuration manager export
 * its settings. It hashes both with one SHA256 instance, then compresses both into files at
 * temporary storage paths. Nested try/finally blocks dispose the configuration, the driver folder
 * and the hash object on every path, so only the archive paths and hashes in the returned
 * ExportedPrinter remain.
 */
using Microsoft.Extensions.Logging;
using PrinterDriverCore.Drivers;
using PrinterDriverCore.Models;
using System.Security.Cryptography;
using Sellerex.Algorithm;
using Sellerex.Extensions;
using Sellerex.IO;
using Sellerex.Storage;

namespace PrinterDriverCore.Printers;

internal abstract class BasePrinterManager
{
	protected IConfigurationManager ConfigurationManager;

	public abstract IEnumerable<PrinterInfo> GetPrinters();

	protected IDriverManager DriverManager { get; }

	protected ITemporaryStorage TemporaryStorage { get; }

	protected ILogger Logger { get; }

	protected BasePrinterManager(ILogger logger, ITemporaryStorage temporaryStorage, IDriverManager driverManager, IConfigurationManager configurationManager)
	{
		Logger = logger;
		TemporaryStorage = temporaryStorage;
		DriverManager = driverManager;
		ConfigurationManager = configurationManager;
	}

	public async Task<ExportedPrinter> ExportPrinterAsync(PrinterInfo printerInfo)
	{
		// The driver comes from the enumerated printer, while the configuration export below
		// receives the caller's printerInfo.
		PrinterInfo printer = GetPrinters().FirstOrDefault((PrinterInfo x) => x.Name == printerInfo.Name);
		if (printer == null)
		{
			throw new PrinterNotFoundException();
		}
		TemporaryDirectory driverFolder = await ExportDriverAsync(printerInfo, printer).ConfigureAwait(continueOnCapturedContext: false);
		try
		{
			TemporaryFileSystemEntry configuration = ConfigurationManager.ExportConfiguration(printerInfo);
			try
			{
				SHA256 hashAlgorithm = SHA256.Create();
				try
				{
					// The hashes describe the uncompressed entries, not the archives.
					HashValue configurationHash = configuration.CalculateHash(hashAlgorithm);
					HashValue driverFolderHash = driverFolder.CalculateHash(hashAlgorithm);
					var (driverArchive, configurationArchive) = await CompressDriverAndConfigurationAsync(printerInfo, driverFolder, configuration);
					return new ExportedPrinter(driverArchive, driverFolderHash, configurationArchive, configurationHash);
				}
				finally
				{
					hashAlgorithm?.Dispose();
				}
			}
			finally
			{
				configuration?.Dispose();
			}
		}
		finally
		{
			driverFolder?.Dispose();
		}
	}

	/// <summary>
	/// Returns the directory undisposed on success; if the driver export throws, the directory is
	/// disposed before the exception is rethrown.
	/// </summary>
	private async Task<TemporaryDirectory> ExportDriverAsync(PrinterInfo printerInfo, PrinterInfo printer)
	{
		TemporaryDirectory temporaryDirectory = new TemporaryDirectory();
		try
		{
			Logger.LogDebug("Exporting printer driver... | Printer={Printer}", printerInfo.Name);
			await DriverManager.ExportDriverAsync(printer.PrinterDriverInfo, temporaryDirectory.FullName).ConfigureAwait(continueOnCapturedContext: false);
			Logger.LogDebug("Printer driver exported. | Printer={Printer}", printerInfo.Name);
			return temporaryDirectory;
		}
		catch
		{
			temporaryDirectory.Dispose();
			throw;
		}
	}

	/// <summary>
	/// Both archive files are created at paths from temporary storage. A configuration that is a
	/// single file is archived with the file variant, and a directory with the directory variant.
	/// </summary>
	private async Task<(string driverFile, string configurationFile)> CompressDriverAndConfigurationAsync(PrinterInfo printerInfo, TemporaryDirectory driverFolder, TemporaryFileSystemEntry configuration)
	{
		TemporaryFile driverArchiveFile = new TemporaryFile(TemporaryStorage.GetTempPath());
		try
		{
			TemporaryFile configurationArchiveFile = new TemporaryFile(TemporaryStorage.GetTempPath());
			try
			{
				Logger.LogDebug("Compressing printer driver and its configuration... | Printer={Printer}", printerInfo.Name);
				if (configuration is TemporaryFile)
				{
					await Sellerex.Compression.Utils.CreateTarGzFromFileAsync(configuration.FullName, configurationArchiveFile.FullName);
				}
				else
				{
					await Sellerex.Compression.Utils.CreateTarGzFromDirectoryAsnyc(configuration.FullName, configurationArchiveFile.FullName);
				}
				await Sellerex.Compression.Utils.CreateTarGzFromDirectoryAsnyc(driverFolder.FullName, driverArchiveFile.FullName);
				Logger.LogDebug("Printer driver and its configuration compressed. | Printer={Printer}", printerInfo.Name);
				// Delete-on-dispose is cancelled only after both archives are written. If
				// compression throws, disposal in the finally blocks still removes the files; when
				// it succeeds, the files are kept and their paths are returned.
				driverArchiveFile.CancelDeleteOnDispose();
				configurationArchiveFile.CancelDeleteOnDispose();
				return (driverFile: driverArchiveFile.FullName, configurationFile: configurationArchiveFile.FullName);
			}
			finally
			{
				configurationArchiveFile?.Dispose();
			}
		}
		finally
		{
			driverArchiveFile?.Dispose();
		}
	}

	/// <summary>
	/// Subclasses may override this; by default it imports the printer's configuration through the
	/// configuration manager.
	/// </summary>
	public virtual Task UpdateConfigurationAsync(PrinterInfo printer)
	{
		return ConfigurationManager.ImportConfigurationAsync(printer);
	}
}
