/*
 * Installs and exports macOS printer drivers. Installing fetches a package from the store
 * repository and mirrors its Driver folder onto the root file system. Each bundle under
 * Applications and Library/Printers is replaced only when its hash differs, and files in the other
 * subfolders are copied with overwrite. Exporting works the other way: a PPD's dependencies are
 * copied into a Driver folder laid out by their absolute paths, and the matching PPD files go into
 * a Ppds folder. The result is the layout that installation reads.
 */
using Microsoft.Extensions.Logging;
using System.IO;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using Sellerex.Extensions;

namespace PrinterDriverCore.MacOs;

[SupportedOSPlatform("macos")]
internal class DriverManager : Drivers.IDriverManager
{
    private const string DriverFolder = "Driver";

    private readonly ILogger _logger;
    private readonly DriverStoreRepository _driverStoreRepository;
    private readonly PpdModelsRepository _printersDriversModelRepository;

    public DriverManager(ILogger<DriverManager> logger, DriverStoreRepository driverStoreRepository,
        PpdModelsRepository printersDriversModelRepository)
    {
        _logger = logger;
        _driverStoreRepository = driverStoreRepository;
        _printersDriversModelRepository = printersDriversModelRepository;
    }

    public async Task EnsureInstalledPrinterDriverAsync(Models.PrinterDriverInfo printerDriverInfo)
    {
        // A package without a Driver subfolder installs nothing.
        var driverFolderPath = Path.Combine(await _driverStoreRepository.GetDriverAsync(printerDriverInfo), DriverFolder);
        if (!Directory.Exists(driverFolderPath))
            return;

        // CopyRemainingFiles skips both of these roots, so their contents are copied only by this
        // directory-level replacement.
        HandleDirectory(Path.Combine(driverFolderPath, "Applications"), driverFolderPath);
        HandleDirectory(Path.Combine(driverFolderPath, "Library", "Printers"), driverFolderPath);
        CopyRemainingFiles(driverFolderPath);
    }

    private void HandleDirectory(string sourceDirectory, string baseDriverPath)
    {
        if (!Directory.Exists(sourceDirectory))
            return;

        foreach (var directory in Directory.EnumerateDirectories(sourceDirectory))
        {
            // Removing the package path turns the entry into its install path, e.g.
            // <store>/Driver/Library/Printers/Vendor becomes /Library/Printers/Vendor.
            var targetPath = directory.Replace(baseDriverPath, "");
            ReplaceDirectoryIfDiffers(baseDriverPath, directory, targetPath);
        }
    }

    private void ReplaceDirectoryIfDiffers(string driverFolderPath, string from, string to)
    {
        if (!Directory.Exists(from))
            return;

        // A copy already installed with the same hash is left alone. Otherwise it is deleted
        // first, because CopyDirectory does not overwrite files that already exist.
        if (Directory.Exists(to))
        {
            if (DirectoriesAreSame(from, to))
                return;

            Directory.Delete(to, true);
        }

        CopyDirectory(from, (entry) => entry.FullName.Replace(driverFolderPath, ""));
    }

    /// <summary>
    /// Copies regular files and recreates symlinks as links instead of following them. The callback
    /// maps each source entry to its destination, and parent directories are created as needed.
    /// </summary>
    private void CopyDirectory(string directory,
        Func<FileSystemInfo, string> destinationPathBuilderFunction,
        bool convertToRelativeSymlinks = false)
    {
        FileSystemInfoUtils.SeparateFilesAndSymlinks(directory, out var files, out var symlinks);

        foreach (var file in files)
        {
            var destinationFile = new FileInfo(destinationPathBuilderFunction.Invoke(file));
            destinationFile.Directory!.Create();
            file.CopyTo(destinationFile.FullName);
        }

        foreach (var fileSystemInfo in symlinks)
        {
            // An absolute target is rewritten relative to the link's own directory when requested.
            // For example, a link in /Library/Printers/X that points to /Library/Printers/X/lib/a
            // becomes lib/a, so it still resolves inside an export folder.
            var linkTarget = convertToRelativeSymlinks && fileSystemInfo.LinkTarget.StartsWith('/')
                ? Path.GetRelativePath(new FileInfo(fileSystemInfo.FullName).Directory!.FullName,
                    fileSystemInfo.LinkTarget)
                : fileSystemInfo.LinkTarget;
            var destination = destinationPathBuilderFunction.Invoke(fileSystemInfo);
            // Both branches create only the parent directory, which leaves the link path itself
            // free for CreateSymbolicLink.
            if (fileSystemInfo.Attributes.HasFlag(FileAttributes.Directory))
                new DirectoryInfo(destination).Parent!.Create();
            else
                new FileInfo(destination).Directory!.Create();
            File.CreateSymbolicLink(destinationPathBuilderFunction.Invoke(fileSystemInfo), linkTarget);
        }
    }

    /// <summary>
    /// Any exception while hashing counts as a difference, so the installed copy is replaced
    /// instead of halting installation.
    /// </summary>
    private bool DirectoriesAreSame(string dir1, string dir2)
    {
        try
        {
            using var sha256 = SHA256.Create();
            return sha256.CalculcateHashDirectory(dir1, true) == sha256.CalculcateHashDirectory(dir2, true);
        }
        catch (Exception exception)
        {
            _logger.LogDebug(exception, "Comparing directories for equality failed. | Dir1={Dir1} | Dir2={Dir2}", dir1,
                dir2);
            return false;
        }
    }

    /// <summary>
    /// Copies every file below the package's other top-level subfolders to its absolute path,
    /// overwriting existing files. Files placed directly in the Driver folder are not copied, since
    /// only its subdirectories are enumerated.
    /// </summary>
    private void CopyRemainingFiles(string driverFolderPath)
    {
        // Exclude already handled directories
        var excludedPaths = new[]
        {
            Path.Combine(driverFolderPath, "Applications"),
            Path.Combine(driverFolderPath, "Library", "Printers")
        };

        var directories = Directory.EnumerateDirectories(driverFolderPath, "*", SearchOption.TopDirectoryOnly);

        // The trailing separator in the exclusion test keeps a sibling such as
        // Library/PrintersExtra from being excluded along with Library/Printers.
        var files = directories.SelectMany(dir => Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
            .Where(file => !excludedPaths.Exists(excluded => file.StartsWith(excluded + Path.DirectorySeparatorChar)));
        foreach (var file in files)
        {
            var destinationPath = file.Replace(driverFolderPath, "");
            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
            File.Copy(file, destinationPath, true);
        }
    }

    private static readonly string PpdFilesPath = "Ppds";

    /// <summary>
    /// The driver info must be a PrinterDriverInfoMac. Each dependency lands at exportTo/Driver
    /// plus its absolute path, e.g. /Library/Printers/Vendor goes to
    /// exportTo/Driver/Library/Printers/Vendor. Directories are copied with relative symlinks.
    /// </summary>
    public async Task ExportDriverAsync(Models.PrinterDriverInfo printerDriverInfo, string exportTo)
    {
        var driverFolder = Path.Combine(exportTo, DriverFolder);
        var exportPpdTo = Path.Combine(exportTo, PpdFilesPath);

        Directory.CreateDirectory(exportPpdTo);

        var printerDriverInfoMac = printerDriverInfo as PrinterDriverInfoMac;
        var dependencyEntries = printerDriverInfoMac.PpdModel.GetDependencyEntries();

        var destinationPathBuilder = (FileSystemInfo entry) => Path.Combine(driverFolder, entry.FullName.TrimStart('/'));
        foreach (var directory in dependencyEntries.OfType<DirectoryInfo>())
            CopyDirectory(directory.FullName, destinationPathBuilder, true);

        foreach (var file in dependencyEntries.OfType<FileInfo>())
        {
            var destinationPath = destinationPathBuilder.Invoke(file);
            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
            file.CopyTo(destinationPath);
        }

        var ppdModels = await GetPpdsWithSameVersionAsync(printerDriverInfoMac.PpdModel).ConfigureAwait(false);
        Directory.CreateDirectory(Path.GetDirectoryName(exportPpdTo)!);
        ppdModels.ForEach(ppdModel =>
        {
            var destinationPath = Path.Combine(exportPpdTo, Path.GetFileName(ppdModel.PpdFile));
            File.Copy(ppdModel.PpdFile, destinationPath);
        });
    }

    /// <summary>
    /// An AirPrint model, or a model missing from its manufacturer-and-version set, exports only
    /// its own PPD. Membership uses PpdModel's value equality, which ignores the file path.
    /// </summary>
    private async Task<IEnumerable<PpdModel>> GetPpdsWithSameVersionAsync(PpdModel ppdModel)
    {
        if (ppdModel.IsAirPrint)
            return new[] {ppdModel};

        var models = await _printersDriversModelRepository
            .TryToGetManufacturerRepositoryAsync(ppdModel.Manufacturer, ppdModel.Version).ConfigureAwait(false);
        return models?.Contains(ppdModel) == true ? models : new HashSet<PpdModel> {ppdModel};
    }
}
