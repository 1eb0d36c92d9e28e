/*
 * Resolves a printer configuration to a local folder named after its hash. The folder is
 * downloaded and unpacked again whenever it is missing or its contents fail the hash check.
 */
using Microsoft.Extensions.Options;
using PrinterDriverCore.Models;
using System.IO;
using System.Runtime.Versioning;
using Sellerex.IO;

namespace PrinterDriverCore.MacOs;

[SupportedOSPlatform("macos")]
internal class DriverStoreRepository : BaseDriverStoreRepository
{
    public DriverStoreRepository(IOptions<PrinterDriverCoreOptions> options, Drivers.IDownloader downloader) : base(options, downloader)
    {
    }

    public async Task<string?> GetConfigurationAsync(PrinterConfiguration printerConfiguration)
    {
        EnsureConfigurationFolderExist();

        using var configurationFolder = new TemporaryDirectory(
         Path.Combine( ConfigurationFolder, printerConfiguration.Hash.Hash));
        if (!configurationFolder.FileSystemInfo.Exists ||
            !IsDirectoryHashValid(configurationFolder.FullName, printerConfiguration.Hash))
        {
            if (configurationFolder.FileSystemInfo.Exists)
                configurationFolder.Delete(true);

            configurationFolder.Create();
            await DownloadAndDecompressFileAsync(printerConfiguration.Hash, configurationFolder);
        }

        // This is reached only once the folder is valid or freshly filled. An exception during
        // download skips this call and leaves the folder to the temporary directory's dispose
        // handling.
        configurationFolder.CancelDeleteOnDispose();
        return configurationFolder.FullName;
    }
}
