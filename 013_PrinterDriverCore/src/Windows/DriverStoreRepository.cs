/*
 * Returns the local path of a printer configuration file, stored under the configuration folder
 * and named by its hash. A file is reused only if it exists and its computed hash equals the
 * expected one. Otherwise it is deleted and downloaded again.
 */
using Microsoft.Extensions.Options;
using PrinterDriverCore.Drivers;
using PrinterDriverCore.Models;
using System.Runtime.Versioning;
using Sellerex.Algorithm;
using Sellerex.Extensions;
using Sellerex.IO;

namespace PrinterDriverCore.Windows;

[SupportedOSPlatform("windows")]
internal class DriverStoreRepository : BaseDriverStoreRepository
{
    public DriverStoreRepository(IOptions<PrinterDriverCoreOptions> options, IDownloader downloader)
        : base(options, downloader)
    {
    }

    public virtual async Task<string> GetConfigurationAsync(PrinterConfiguration printerConfiguration)
    {
        EnsureConfigurationFolderExist();
        // The using disposes the entry on any exception, including a failed download.
        // CancelDeleteOnDispose is reached only on success, so the file stays on disk only then.
        using var configurationPath = new TemporaryFile(Path.Combine(ConfigurationFolder, printerConfiguration.Hash.Hash));
        if (!configurationPath.FileSystemInfo.Exists || !IsFileHashValid(configurationPath.FullName, printerConfiguration.Hash))
        {
            configurationPath.FileSystemInfo.Delete();
            await DownloadAndDecompressFileAsync(printerConfiguration.Hash, configurationPath);
        }

        configurationPath.CancelDeleteOnDispose();
        return configurationPath.FullName;
    }
    
    private bool IsFileHashValid(string file, HashValue hash)
    {
        // The hash algorithm is picked by the expected hash value itself, so each configuration
        // can use its own algorithm.
        using var hashAlgorithm = hash.CreateHashAlghorithm();
        return File.Exists(file) && hashAlgorithm.CalculateHashFile(file) == hash.Hash;
    }
}
