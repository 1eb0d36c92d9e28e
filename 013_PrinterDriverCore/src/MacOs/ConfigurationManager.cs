/*
 * Moves a macOS printer's presets and PPD between the system and a configuration folder. Export
 * writes both into a new temporary directory that the caller owns. Import reads the same two file
 * names from a folder the driver store returns, loads the presets with defaults run as the current
 * user, and overwrites the driver's setup file with the PPD.
 */
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using PrinterDriverCore.Drivers;
using PrinterDriverCore.Models;
using System.IO;
using DesktopClient.Interop.Mac.SystemApi;
using Sellerex.Algorithm;
using Sellerex.IO;
using Sellerex.Utils;
using System;

namespace PrinterDriverCore.MacOs;

[SupportedOSPlatform("macos")]
internal class ConfigurationManager : IConfigurationManager
{
	private readonly ILogger _logger;

	private readonly DriverStoreRepository _driverStoreRepository;

	private const string PresetFileName = "Preset.plist";

	private const string PpdFileName = "Ppd.ppd";

    public ConfigurationManager(ILogger<ConfigurationManager> logger, DriverStoreRepository driverStoreRepository)
	{
		_logger = logger;
		_driverStoreRepository = driverStoreRepository;
	}

	public TemporaryFileSystemEntry ExportConfiguration(PrinterInfo printer)

	{
		PrinterConfigurationMac configuration = printer.PrinterConfiguration as PrinterConfigurationMac;
		string currentUser = Utils.GetCurrentUser();
		TemporaryDirectory folder = new TemporaryDirectory();
		string presetFile = Path.Combine(folder.FullName, PresetFileName);

		string ppdFile = Path.Combine(folder.FullName, PpdFileName);
		// On any failure the temporary directory is disposed before the exception is rethrown; on
		// success it is returned undisposed, and the caller must dispose it.
		try
        {
            PresetParser.SavePresetsForPrinter(currentUser, presetFile, printer.Name, configuration.Presets);
			File.Copy(printer.PrinterDriverInfo.SetupFile, ppdFile);
			return folder;
		}
		catch
		{
			folder.Dispose();
			throw;
		}
	}

	public async Task ImportConfigurationAsync(PrinterInfo printer)
	{
		_logger.LogDebug("Aplying configuration to the printer... | PrinterName={PrinterName} | ConfigurationName={ConfigurationName}", printer.FriendlyName, printer.PrinterConfiguration.Name);
		string currentUser = Utils.GetCurrentUser();
		string folder = await _driverStoreRepository.GetConfigurationAsync(printer.PrinterConfiguration).ConfigureAwait(continueOnCapturedContext: false);
		string presetFile = Path.Combine(folder, PresetFileName);
		string ppdFile = Path.Combine(folder, PpdFileName);
		// The next command runs defaults import under sudo as the current user with a 10-second
		// limit, and its result must be a success before the PPD is copied.
		string preferencesPath = PresetParser.PrinterPresetsPath(currentUser, printer.Name);
        (await CommandExecutor.ExecuteAsync("sudo", TimeSpan.FromSeconds(10.0), $"-u {EscapeQuotes(currentUser)} -- /bin/bash -c \"/usr/bin/defaults import '{EscapeQuotes(preferencesPath)}' '{EscapeQuotes(presetFile)}'\"").ConfigureAwait(continueOnCapturedContext: false)).EnsureSuccessResult();
		File.Copy(ppdFile, printer.PrinterDriverInfo.SetupFile, overwrite: true);
	}

	/// <summary>
	/// Prepares a value for single quotes inside a double-quoted bash -c string: each ' becomes
	/// '\'' and each " becomes \", so a'b turns into a'\''b, while null stays null.
	/// </summary>
	private static string EscapeQuotes(string value)
	{
		return value?.Replace("'", "'\\''").Replace("\"", "\\\"");
	}
}
