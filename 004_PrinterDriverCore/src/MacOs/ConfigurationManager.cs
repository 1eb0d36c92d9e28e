/*
 * Moves a macOS printer's configuration in and out of two files: the current user's presets for
 * the named printer, saved as a plist, and the printer's PPD setup file. Export writes both files
 * into a new temporary directory and returns it, so the caller owns its deletion. Import fetches a
 * stored configuration folder and loads its presets into the user's preferences with the defaults
 * tool, run as that user. It then overwrites the installed PPD. Both directions use the same fixed
 * file names, so an exported folder can later be imported.
 */
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using PrinterDriverCore.Models;
using Sellerex.IO;
using Utils = DesktopClient.Interop.Mac.SystemApi.Utils;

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
        // The null-forgiving cast assumes the macOS configuration subtype; any other type yields
        // null, which fails when Presets is read.
        var configuration = (printer.PrinterConfiguration as PrinterConfigurationMac)!;
        var currentUser = Utils.GetCurrentUser();
        var directory = new TemporaryDirectory();
        var presetFilePath = System.IO.Path.Combine(directory.FullName, PresetFileName);
        var ppdFilePath = System.IO.Path.Combine(directory.FullName, PpdFileName);
        try
        {
            PresetParser.SavePresetsForPrinter(currentUser, presetFilePath, printer.Name, configuration.Presets);
            System.IO.File.Copy(printer.PrinterDriverInfo.SetupFile, ppdFilePath);
            // The directory is returned undisposed, so it and both files stay on disk for the
            // caller.
            return directory;
        }
        catch
        {
            // On any failure the partly filled directory is deleted before rethrowing, so no
            // temporary folder is left behind.
            directory.Dispose();
            throw;
        }
    }

    public async Task ImportConfigurationAsync(PrinterInfo printer)
    {
        _logger.LogDebug("Aplying configuration to the printer... | PrinterName={PrinterName} | ConfigurationName={ConfigurationName}",
            printer.FriendlyName, printer.PrinterConfiguration!.Name);
        var currentUser = Utils.GetCurrentUser();
        var configurationFolder =
            await _driverStoreRepository.GetConfigurationAsync(printer.PrinterConfiguration).ConfigureAwait(false);
        var presetFilePath = System.IO.Path.Combine(configurationFolder, PresetFileName);
        var ppdFile = System.IO.Path.Combine(configurationFolder, PpdFileName);

        // The import runs through sudo as the current user so the presets land in that user's
        // preferences. Both paths sit inside single quotes after escaping. The result is checked
        // with EnsureSuccessResult before the PPD is touched.
        var preferencesPath = PresetParser.PrinterPresetsPath(currentUser, printer.Name);
        (await Sellerex.Utils.CommandExecutor.ExecuteAsync("sudo", timeout: TimeSpan.FromSeconds(10),
                $"-u {currentUser} -- /bin/bash -c \"/usr/bin/defaults import '{EscapeSingleQuotes(preferencesPath)}' '{EscapeSingleQuotes(presetFilePath)}'\"")
            .ConfigureAwait(false)).EnsureSuccessResult();
        // The PPD is copied last and overwrites the installed setup file.
        System.IO.File.Copy(ppdFile, printer.PrinterDriverInfo.SetupFile, true);
    }

    /// <summary>
    /// Each ' becomes '\'' (close the quote, add an escaped quote, reopen), so a'b becomes a'\''b
    /// and stays one shell argument; null becomes an empty string.
    /// </summary>
    private static string EscapeSingleQuotes(string value)
    {
        return value?.Replace("'", "'\\''") ?? string.Empty;
    }
}
