/*
 * Installs a printer driver on macOS by copying the "Driver" folder that the store repository
 * fetches onto the root filesystem. Each path inside the store folder becomes an absolute path
 * once the store prefix is removed. Subfolders of Applications and Library/Printers are replaced
 * as whole directories, and only when their content hash differs. Files in any other top-level
 * subfolder are copied one by one, overwriting what is there. Export works the other way: it
 * copies a PPD model's dependencies under exportTo/Driver and writes matching PPD files into
 * exportTo/Ppds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using PrinterDriverCore.Drivers;
using PrinterDriverCore.Models;
using Sellerex.Extensions;

namespace PrinterDriverCore.MacOs
{
    [SupportedOSPlatform("macos")]
    internal class DriverManager : IDriverManager
    {
        private const string DriverFolder = "Driver";
        private static readonly string PpdFilesPath = "Ppds";

        private readonly ILogger _logger;
        private readonly DriverStoreRepository _driverStoreRepository;
        private readonly PpdModelsRepository _printersDriversModelRepository;

        public DriverManager(
            ILogger<DriverManager> logger,
            DriverStoreRepository driverStoreRepository,
            PpdModelsRepository printersDriversModelRepository
        )
        {
            _logger = logger;
            _driverStoreRepository = driverStoreRepository;
            _printersDriversModelRepository = printersDriversModelRepository;
        }

        public async Task EnsureInstalledPrinterDriverAsync(PrinterDriverInfo printerDriverInfo)
        {
            // The store folder contains a Driver tree laid out like the target root, so
            // <store>/Driver/Library/Printers/X is installed to /Library/Printers/X. If that tree
            // is missing, nothing is installed.
            var driverFolderPath = Path.Combine(await _driverStoreRepository.GetDriverAsync(printerDriverInfo), DriverFolder);

            if (!Directory.Exists(driverFolderPath))
                return;

            // These two areas are treated as bundles. CopyRemainingFiles skips them, so each file
            // is written by exactly one path.
            HandleDirectory(Path.Combine(driverFolderPath, "Applications"), driverFolderPath);
            HandleDirectory(Path.Combine(driverFolderPath, "Library", "Printers"), driverFolderPath);

            CopyRemainingFiles(driverFolderPath);
        }

        /// <summary>
        /// Each immediate subdirectory of sourceDirectory is handled as one unit. Its target is its
        /// own path with baseDriverPath removed.
        /// </summary>
        private void HandleDirectory(
            string sourceDirectory,
            string baseDriverPath
        )
        {
            if (!Directory.Exists(sourceDirectory))
                return;

            var subdirectories = Directory.EnumerateDirectories(sourceDirectory);

            foreach (var from in subdirectories) {
                var targetPath = from.Replace(baseDriverPath, "");

                ReplaceDirectoryIfDiffers(baseDriverPath, from, targetPath);
            }
        }

        /// <summary>
        /// An existing target is kept when both trees hash the same. Otherwise it is deleted
        /// recursively before copying, because CopyDirectory copies without overwrite and would
        /// throw on files that are already there.
        /// </summary>
        private void ReplaceDirectoryIfDiffers(string driverFolderPath, string from, string to)
        {
            if (!Directory.Exists(from))
                return;

            if (Directory.Exists(to)) {
                if (DirectoriesAreSame(from, to))
                    return;

                Directory.Delete(to, true);
            }

            // Each entry's destination comes from its own full name with the store prefix removed,
            // so nested files land at the matching place under the target.
            CopyDirectory(from, entry => entry.FullName.Replace(driverFolderPath, ""));
        }

        /// <summary>
        /// Regular files are copied and their parent folders are created first. Symlinks are
        /// recreated as links rather than followed. With convertToRelativeSymlinks, an absolute
        /// target becomes relative to the link's source folder: a link in /Library/Printers/V
        /// pointing at /Library/Printers/V/b becomes "b".
        /// </summary>
        private void CopyDirectory(string directory, Func<FileSystemInfo, string> destinationPathBuilderFunction, bool convertToRelativeSymlinks = false)
        {
            FileSystemInfoUtils.SeparateFilesAndSymlinks(directory,
                out IEnumerable<FileInfo> entries, out IEnumerable<FileSystemInfo> symlinks);

            foreach (var entry in entries) {
                var destinationFile = new FileInfo(destinationPathBuilderFunction.Invoke(entry));
                destinationFile.Directory.Create();
                entry.CopyTo(destinationFile.FullName);
            }

            foreach (var entry in symlinks) {
                var symlinkTarget = convertToRelativeSymlinks && entry.LinkTarget.StartsWith('/')
                    ? Path.GetRelativePath(new FileInfo(entry.FullName).Directory.FullName, path: entry.LinkTarget)
                    : entry.LinkTarget;

                var destinationFile = destinationPathBuilderFunction.Invoke(entry);

                // For a directory symlink only the parent is created. Creating the path itself
                // would occupy the place the link needs, and CreateSymbolicLink fails if the path
                // already exists.
                if (entry.Attributes.HasFlag(FileAttributes.Directory))
                    new DirectoryInfo(destinationFile).Parent.Create();
                else
                    new FileInfo(destinationFile).Directory.Create();

                File.CreateSymbolicLink(destinationPathBuilderFunction.Invoke(entry), symlinkTarget);
            }
        }

        /// <summary>
        /// Hashes both trees with SHA-256 using CalculcateHashDirectory. Any exception counts as
        /// "different", so the caller replaces the target.
        /// </summary>
        private bool DirectoriesAreSame(string dir1, string dir2)
        {
            try {
                using var sha256 = SHA256.Create();
                var hash1 = sha256.CalculcateHashDirectory(dir1, true);
                var hash2 = sha256.CalculcateHashDirectory(dir2, true);

                return hash1 == hash2;
            }
            catch (Exception e) {
                _logger.LogDebug(e, "Comparing directories for equality failed. | Dir1={Dir1} | Dir2={Dir2}", dir1, dir2);
                return false;
            }
        }

        /// <summary>
        /// Only files inside top-level subfolders are copied; loose files directly in the Driver
        /// folder are not. The separator added to each excluded path means a folder such as
        /// "ApplicationsX" is still copied.
        /// </summary>
        private void CopyRemainingFiles(string driverFolderPath)
        {
            var excludedPaths = new[] {
                Path.Combine(driverFolderPath, "Applications"),
                Path.Combine(driverFolderPath, "Library", "Printers")
            };

            var filesToCopy = Directory.EnumerateDirectories(driverFolderPath, "*", SearchOption.TopDirectoryOnly)
                                               .SelectMany(dir => Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
                                               .Where(file => !excludedPaths.Exists(excluded => file.StartsWith(excluded + Path.DirectorySeparatorChar)));

            foreach (var driverFile in filesToCopy) {
                // The absolute destination, formed by dropping the store prefix.
                var absoluteFilePath = driverFile.Replace(driverFolderPath, "");
                // Destination folders may not exist on the system yet.
                Directory.CreateDirectory(Path.GetDirectoryName(absoluteFilePath));
                File.Copy(driverFile, absoluteFilePath, true);
            }
        }

        /// <summary>
        /// printerDriverInfo must be a PrinterDriverInfoMac. Any other type makes the cast give
        /// null, and reading PpdModel then throws.
        /// </summary>
        public async Task ExportDriverAsync(PrinterDriverInfo printerDriverInfo, string exportTo)
        {
            var driverFolder = Path.Combine(exportTo, DriverFolder);
            var exportPpdTo = Path.Combine(exportTo, PpdFilesPath);

            Directory.CreateDirectory(exportPpdTo);

            var printerDriverInfoMac = (printerDriverInfo as PrinterDriverInfoMac)!;

            var entries = printerDriverInfoMac.PpdModel.GetDependencyEntries();

            // The leading '/' is trimmed because Path.Combine drops driverFolder when the second
            // part is rooted. With the trim, /Library/Printers/X maps to
            // exportTo/Driver/Library/Printers/X.
            Func<FileSystemInfo, string> destinationPathBuilderFunction = entry => {
                return Path.Combine(driverFolder, entry.FullName.TrimStart('/'));
            };

            foreach (var directory in entries.OfType<DirectoryInfo>()) {
                CopyDirectory(directory.FullName, destinationPathBuilderFunction, true);
            }

            foreach (var fileEntry in entries.OfType<FileInfo>()) {
                var destinationFile = destinationPathBuilderFunction.Invoke(fileEntry);
                Directory.CreateDirectory(Path.GetDirectoryName(destinationFile));
                // The copy does not overwrite, so the export target is expected to be empty.
                fileEntry.CopyTo(destinationFile);
            }

            var ppdsWithSameVersion = await GetPpdsWithSameVersionAsync(printerDriverInfoMac.PpdModel).ConfigureAwait(false);

            Directory.CreateDirectory(Path.GetDirectoryName(exportPpdTo));

            ppdsWithSameVersion.ForEach(ppdModel => {
                var destinationFile = Path.Combine(exportPpdTo, Path.GetFileName(ppdModel.PpdFile));
                File.Copy(ppdModel.PpdFile, destinationFile);
            });
        }

        /// <summary>
        /// An AirPrint model exports only its own PPD. Otherwise the manufacturer set for the same
        /// version is used, but only when it contains this model; a null or non-matching result
        /// falls back to the model alone.
        /// </summary>
        private async Task<IEnumerable<PpdModel>> GetPpdsWithSameVersionAsync(PpdModel ppdModel)
        {
            if (ppdModel.IsAirPrint)
                return new[] { ppdModel };

            return (await _printersDriversModelRepository.TryToGetManufacturerRepositoryAsync(ppdModel.Manufacturer, ppdModel.Version).ConfigureAwait(false)) switch {
                { } res when res.Contains(ppdModel) => res,
                _ => new HashSet<PpdModel> { ppdModel },
            };
        }
    }
}
