/*
 * Exports diagnostics into a zip archive that the user picks through a save dialog. CollectAsync
 * proposes a timestamped name on the desktop. ZipToAsync then fills the archive with the top-level
 * files from the agent and service log folders, the configuration file, and a JSON dump of
 * collected system data. Each source is copied to a temporary file before it is added, and any
 * failure is logged rather than thrown.
 */
using System.IO.Compression;
using DesktopClient.Agent.Library.Providers.SystemInfo;
using DesktopClient.Agent.Library.Providers.UI;
using DesktopClient.Shared.Configuration.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Sellerex.IO;

namespace DesktopClient.Agent.Library.Storage;

public class LogsExporter
{
    private const string DiagnosticDataFileName = "systemInfo.json";
    private readonly ILogger _logger;
    private readonly DesktopClient.Shared.Configuration.Options.AppOptions _appOptions;
    private readonly StorageOptions _storageOptions;
    private readonly DiagnosticDataCollector _diagnosticDataCollector;
    private readonly ISaveDialogProvider _saveDialogProvider;

    public LogsExporter(
        ILogger<LogsExporter> logger,
        IOptions<AppOptions> appOptions,
        IOptions<StorageOptions> storageOptions,
        DiagnosticDataCollector diagnosticDataCollector,
        ISaveDialogProvider saveDialogProvider)
    {
        _logger = logger;
        _appOptions = appOptions.Value;
        _storageOptions = storageOptions.Value;
        _diagnosticDataCollector = diagnosticDataCollector;
        _saveDialogProvider = saveDialogProvider;
    }

    public async Task CollectAsync()
    {
        string initialDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        // The time part uses dashes and an underscore instead of colons, which Windows file names
        // cannot contain.
        string defaultFilename = $"{_appOptions.BrandedAppName}-Logs_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.zip";

        string filePath = await _saveDialogProvider.ShowAsync(initialDir, defaultFilename,
            new KeyValuePair<string, string>("ZIP file", ".zip"));

        // A null path from the dialog skips the export entirely.
        if (filePath != null)
        {
            await ZipToAsync(filePath);
        }
    }

    private async Task ZipToAsync(string filePath)
    {
        try
        {
            // Declared before the archive, so it is disposed only after the archive has been
            // closed and written.
            using var diagnosticDataFile = await GetDiagnosticDataFileAsync();
            // Update mode creates the file if it is missing; otherwise it adds entries to the
            // existing archive.
            using var zip = ZipFile.Open(filePath, ZipArchiveMode.Update);

            // Directory.GetFiles lists only the top level, so files in subfolders are left out.
            // Agent logs go under Agent and service logs under Service.
            foreach (var logFile in Directory.GetFiles(_storageOptions.UserApplicationLogFolder))
                AddFileToZip(zip, logFile, "Agent");

            foreach (var logFile in Directory.GetFiles(_storageOptions.DataApplicationLogFolder))
                AddFileToZip(zip, logFile, "Service");

            AddFileToZip(zip, _storageOptions.ConfigurationFilePath, "");
            // The explicit name replaces the temporary file's own name inside the archive.
            AddFileToZip(zip, diagnosticDataFile.FullName, "", DiagnosticDataFileName);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Exporting logs to zip file failed | Error={Message}", e.Message);
        }
    }

    private async Task<TemporaryFile> GetDiagnosticDataFileAsync()
    {
        var data = await _diagnosticDataCollector.CollectDataAsync();
        var file = new TemporaryFile();
        await File.WriteAllTextAsync(file.FullName, JsonConvert.SerializeObject(data, Formatting.Indented));
        return file;
    }

    /// <summary>
    /// An empty zipDirectory puts the entry at the archive root, because Path.Combine then returns
    /// the name alone.
    /// </summary>
    private static void AddFileToZip(ZipArchive zip, string filePath, string zipDirectory, string fileName = null)
    {
        string temporaryFile = Sellerex.Path.GetTemporarySafeFile();

        // Copying helps with locked file issues while reading
        File.Copy(filePath, temporaryFile, true);

        try
        {
            // If the copy fails, the exception leaves before the try, so only a copied temporary
            // file is deleted.
            zip.CreateEntryFromFile(temporaryFile, Path.Combine(zipDirectory, fileName ?? Path.GetFileName(filePath)));
        }
        finally
        {
            File.Delete(temporaryFile);
        }
    }
}
