/*
 * Extends the macOS driver store with a way to get a printer configuration folder named after its
 * hash. An existing folder is reused when its content matches the hash. Otherwise it is deleted,
 * recreated and filled by downloading and decompressing the archive.
 */
using System.IO;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using PrinterDriverCore.Drivers;
using PrinterDriverCore.Models;
using Sellerex.IO;

namespace PrinterDriverCore.MacOs
{
    [SupportedOSPlatform("macos")]
    internal class DriverStoreRepository : BaseDriverStoreRepository
    {
        public DriverStoreRepository(IOptions<PrinterDriverCoreOptions> options, IDownloader downloader) : base(options, downloader)
        {
        }

        public async Task<string> GetConfigurationAsync(PrinterConfiguration printerConfiguration)
        {
            EnsureConfigurationFolderExist();

            using var configurationFolder = new TemporaryDirectory(Path.Combine(ConfigurationFolder, printerConfiguration.Hash.Hash));

            if (!configurationFolder.FileSystemInfo.Exists || !IsDirectoryHashValid(configurationFolder.FullName, printerConfiguration.Hash)) {
                if (configurationFolder.FileSystemInfo.Exists)
                    configurationFolder.Delete(true);

                configurationFolder.Create();
                await DownloadAndDecompressFileAsync(printerConfiguration.Hash, configurationFolder);
            }

            // This line runs only if validation or download finished without throwing, so an
            // exception skips it and leaves the wrapper's dispose handling intact.
            configurationFolder.CancelDeleteOnDispose();

            return configurationFolder.FullName;
        }
    }
}
