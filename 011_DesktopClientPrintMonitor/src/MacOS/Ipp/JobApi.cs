/*
 * Wraps single IPP operations on one CUPS job: hold, read attributes, release, cancel and download
 * its document. Each call builds its own SharpIpp client and fills its request through
 * PrepareRequest. Every operation catches its own failures and logs them. Instead of throwing, the
 * methods that return a value give null on failure, so callers must check for null.
 */
using Microsoft.Extensions.Logging;
using Sellerex;
using Path = Sellerex.Path;

namespace DesktopClient.PrintMonitor.MacOS.Ipp;

internal class JobApi(ILogger logger)
{
    /// <summary>
    /// Holding a job keeps it from printing until ReleaseJob or CancelJob is sent for the same job.
    /// </summary>
    public async Task PauseJobAsync(Job job, Printer printer)
    {
        var ippClient = new SharpIpp.SharpIppClient();
        var request = new SharpIpp.Models.HoldJobRequest();
        PrepareRequest(job, printer, request);
        try
        {
            await ippClient.HoldJobAsync(request);
            logger.LogInformation("SpoolJob paused. | JobId={Id} | Printer={PrinterName}", job.Id, printer.PrinterName);
        }
        catch (Exception e)
        {
            logger.LogError("Pausing job failed. | JobId={Id} | Printer={PrinterName} | Error={Message}", job.Id, printer.PrinterName, e.Message);
        }
    }

    /// <summary>
    /// Returns null when the request fails, so a null result means the call failed rather than that
    /// the job has no attributes.
    /// </summary>
    public async Task<SharpIpp.Protocol.Models.JobAttributes> GetJobAttributes(Job job, Printer printer)
    {
        var ippClient = new SharpIpp.SharpIppClient();
        var request = new SharpIpp.Models.GetJobAttributesRequest();
        PrepareRequest(job, printer, request);
        try
        {
            var response = await ippClient.GetJobAttributesAsync(request);
            logger.LogInformation("SpoolJob attributes obtained. | JobId={Id} | Printer={PrinterName}", job.Id, printer.PrinterName);
            return response.JobAttributes;
        }
        catch (Exception e)
        {
            logger.LogError("Getting job attributes failed. | JobId={Id} | Printer={PrinterName} | Error={Message}", job.Id, printer.PrinterName, e.Message);
            return null;
        }
    }

    public async Task ReleaseJob(Job job, Printer printer)
    {
        var ippClient = new SharpIpp.SharpIppClient();
        var request = new SharpIpp.Models.ReleaseJobRequest();
        PrepareRequest(job, printer, request);
        try
        {
            await ippClient.ReleaseJobAsync(request);
            logger.LogInformation("SpoolJob released. | JobId={Id} | Printer={PrinterName}", job.Id, printer.PrinterName);
        }
        catch (Exception e)
        {
            logger.LogError("Releasing job failed. | JobId={Id} | Printer={PrinterName} | Error={Message}", job.Id, printer.PrinterName, e.Message);
        }
    }

    public async Task CancelJob(Job job, Printer printer)
    {
        var ippClient = new SharpIpp.SharpIppClient();
        var request = new SharpIpp.Models.CancelJobRequest();
        PrepareRequest(job, printer, request);
        try
        {
            await ippClient.CancelJobAsync(request);
            logger.LogInformation("SpoolJob cancelled. | JobId={Id} | Printer={PrinterName}", job.Id, printer.PrinterName);
        }
        catch (Exception e)
        {
            logger.LogError("Cancelling job failed. | JobId={Id} | Printer={PrinterName} | Error={Message}", job.Id, printer.PrinterName, e.Message);
        }
    }

    /// <summary>
    /// Writes the job's document to a new temporary file and returns that path, and the caller is
    /// responsible for the file from then on. Returns null when the request or the copy fails.
    /// </summary>
    public async Task<string> GetJobFile(Job job, Printer printer)
    {
        var ippClient = new SharpIpp.SharpIppClient();
        var request = new SharpIpp.Models.CupsGetDocumentRequest();
        PrepareRequest(job, printer, request);
        try
        {
            var response = await ippClient.CUPSGetDocument(request);
            var tempFile = Path.GetTemporarySafeFile();
            await using (FileStream fs = new(tempFile, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                await response.Stream.CopyToAsync(fs);
            }

            // The using block disposes only the file stream, so the response stream is closed
            // separately here after the copy.
            response.Stream.Close();
            logger.LogInformation("SpoolJob file downloaded. | JobId={Id} | Printer={PrinterName}", job.Id, printer.PrinterName);
            return tempFile;
        }
        catch (Exception e)
        {
            logger.LogError("Downloading job file failed. | JobId={Id} | Printer={PrinterName} | Error={Message}", job.Id, printer.PrinterName, e.Message);
            return null;
        }
    }

    /// <summary>
    /// Every job request is sent to the printer's own supported URI, not to the PrinterUri taken
    /// from the notification. Each request carries the job id converted to int and the fixed
    /// requesting user name.
    /// </summary>
    private static void PrepareRequest(Job job, Printer printer, SharpIpp.Models.Abstractions.IIppJobRequest request)
    {
        request.PrinterUri = printer.PrinterUriSupported;
        request.JobId = (int)job.Id;
        request.RequestingUserName = Constants.RequestingUserName;
    }
}
