/*
 * Adapts the V3 print server REST client to IDownloader: a driver file named by its hash is
 * fetched from the server's driver store and written into the FileStream the caller supplies.
 */
using DesktopClient.Shared.RestApi;
using PrinterDriverCore.Drivers;
using System.IO;
using System.Threading.Tasks;
using Sellerex.Algorithm;

namespace DesktopClient.Service.PrinterDriverCore;

internal class DriverConfigurationDownloader : IDownloader
{
    private readonly RestClientApiV3PrintServer _restApiPrintServer;

    public DriverConfigurationDownloader(RestClientApiV3PrintServer restApiPrintServer)
    {
        _restApiPrintServer = restApiPrintServer;
    }

    public Task DownloadFileAsync(HashValue hash, FileStream saveTo)
    {
        return _restApiPrintServer.DownloadFileFromDriverStore(hash, saveTo);
    }
}
