/*
 * Keeps driver packages in a local store folder, one subfolder per package hash, and fetches them
 * on demand. GetDriverAsync reuses a subfolder whose contents still hash to the expected value.
 * Otherwise it recreates the subfolder, downloads the archive to a temporary file and extracts it
 * as tar.gz or zip, depending on whether the stream is detected as gzip.
 */
using System.IO.Compression;
using Microsoft.Extensions.Options;
using PrinterDriverCore.Drivers;
using PrinterDriverCore.Models;
using Sellerex.Algorithm;
using Sellerex.Compression;
using Sellerex.Extensions;
using Sellerex.IO;

namespace PrinterDriverCore;

abstract class BaseDriverStoreRepository
{
    readonly PrinterDriverCoreOptions _options;
    readonly IDownloader _downloader;
    
    protected BaseDriverStoreRepository(
        IOptions<PrinterDriverCoreOptions> options,
        IDownloader downloader)
    {
        _options = options.Value;
        _downloader = downloader;
    }

    protected string DriverFolder => Path.Combine(_options.DriverStorageFolder, "Drivers");
    protected string ConfigurationFolder => Path.Combine(_options.DriverStorageFolder, "Configurations");

    public void EnsureConfigurationFolderExist()
    {
        Directory.CreateDirectory(ConfigurationFolder);
    }
        
    public void EnsureDriverFolderExist()
    {
        Directory.CreateDirectory(DriverFolder);
    }

    /// <returns>File path to the driver directory</returns>
    public virtual async Task<string> GetDriverAsync(PrinterDriverInfo printerDriverInfo)
    {
        EnsureDriverFolderExist();
        // The folder name is the hash string itself, so the same hash always maps to the same
        // folder.
        using var driverPath = new TemporaryDirectory(Path.Combine(DriverFolder, printerDriverInfo.Hash.Hash));
        // A missing folder, or one whose contents no longer match the hash, is refilled; a stale
        // folder is deleted first so leftover files don't mix with the new extraction.
        if (!driverPath.FileSystemInfo.Exists || !IsDirectoryHashValid(driverPath.FullName, printerDriverInfo.Hash))
        {
            if (driverPath.FileSystemInfo.Exists)
            {
                driverPath.Delete(true);
            }
            driverPath.Create();
            await DownloadAndDecompressFileAsync(printerDriverInfo.Hash, driverPath);
        }
        // This is reached only after the folder is verified or filled; if the download or
        // extraction throws, the entry is disposed without this cancellation.
        driverPath.CancelDeleteOnDispose();
        return driverPath.FullName;
    }

    protected async Task DownloadAndDecompressFileAsync(HashValue hash, TemporaryFileSystemEntry destination)
    {
        using var archiveFile = new TemporaryFile();
        using var archiveStream = File.Create(archiveFile.FullName);
        await _downloader.DownloadFileAsync(hash, archiveStream);
        // Rewinds after writing so the format check and the extraction both read from the
        // archive's first byte.
        archiveStream.Position = 0;
        if (Utils.IsGzArchiveStream(archiveStream))
        {
            await DecompressTarArchiveAsync(archiveStream, destination);
        }
        else
        {
            DecompressZipArchive(archiveStream, destination);
        }
    }

    async Task DecompressTarArchiveAsync(Stream stream, TemporaryFileSystemEntry destination)
    {
        // A TemporaryFile destination receives a single extracted file; any other entry is treated
        // as a directory to unpack into.
        if (destination is TemporaryFile)
        {
            await Utils.ExtractTarGzFileAsync(stream, destination.FullName);
        }
        else
        {
            await Utils.ExtractTarGzToDirectoryAsync(stream, destination.FullName);
        }
    }
    
    void DecompressZipArchive(Stream stream, TemporaryFileSystemEntry destination)
    {
        if (destination is TemporaryFile)
        {
            Utils.ExtractZipFile(stream, destination.FullName);
        }
        else
        {
            ZipFile.ExtractToDirectory(stream, destination.FullName);
        }
    }

    protected bool IsDirectoryHashValid(string directory, HashValue hash)
    {
        using var hashAlg = hash.CreateHashAlghorithm();
        var dirInfo = new DirectoryInfo(directory);
        // An existing but empty directory is invalid without being hashed, because Any
        // short-circuits before the recursive hash runs.
        return dirInfo.Exists 
            && dirInfo.EnumerateFileSystemInfos().Any()
            && hashAlg.CalculcateHashDirectory(directory, true) == hash.Hash;
    }
}
