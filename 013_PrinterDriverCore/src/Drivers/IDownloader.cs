/*
 * Contract for downloading a file, identified by its hash, into an open stream.
 */
using Sellerex.Algorithm;

namespace PrinterDriverCore.Drivers;

public interface IDownloader
{
	Task DownloadFileAsync(HashValue hash, FileStream saveTo);
}
