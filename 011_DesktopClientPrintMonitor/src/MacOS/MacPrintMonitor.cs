using System.Collections.Concurrent;
using System.Runtime.Versioning;
using DesktopClient.PrintMonitor.MacOS.Ipp;
using DesktopClient.Service.JobProcessor.JobParser;
using DesktopClient.Service.JobProcessor.Models;
using Microsoft.Extensions.Logging;

namespace DesktopClient.PrintMonitor.MacOS;

/// <summary>
/// Holds each new job on an observed CUPS printer, asks whether it may print, then releases or cancels it;
/// completed jobs go to accounting.
/// </summary>
[SupportedOSPlatform("macos")]
internal class MacPrintMonitor : IPrintMonitor
{
    private readonly Func<ILocalPrintMonitoringJob, Task<bool>> _canPrintJob;
    private readonly Action<ILocalPrintMonitoringJob> _accountJob;
    private readonly ILogger _logger;
    private readonly IJobParser _jobParser;
    private readonly CupsConfigurationChecker _cupsConfigurationChecker;
    private readonly PrinterMonitor _printerMonitor;
    private readonly PrintJobMonitor _printJobMonitor;
    private readonly JobApi _jobApi;
    private readonly ConcurrentDictionary<uint, Job> _checkedJobs = new();
    private bool _jobParserEnabled;

    public MacPrintMonitor(
        Func<ILocalPrintMonitoringJob, Task<bool>> canPrintJob,
        Action<ILocalPrintMonitoringJob> accountJob,
        ILogger logger,
        IJobParser jobParser,
        bool jobParserEnabled,
        string[] monitoredPorts)
    {
        _canPrintJob = canPrintJob;
        _accountJob = accountJob;
        _logger = logger;
        _jobParser = jobParser;
        _jobParserEnabled = jobParserEnabled;
        var notificationManager = new NotificationManager(logger);
        _cupsConfigurationChecker = new CupsConfigurationChecker(logger);
        _printerMonitor = new PrinterMonitor(logger, monitoredPorts, notificationManager);
        _printJobMonitor = new PrintJobMonitor(logger, notificationManager);
        _jobApi = new JobApi(logger);
        _printJobMonitor.JobStateChanged += (_, job) => Task.Run(() => OnJobStateChangedAsync(job));
    }

    public async Task StartAsync()
    {
        await _cupsConfigurationChecker.CheckCorrectCupsConfigurationAsync();
        await _printerMonitor.StartAsync();
        await _printJobMonitor.StartAsync();
    }

    public Task StopAsync()
    {
        _printJobMonitor.Stop();
        _printerMonitor.Stop();
        return Task.CompletedTask;
    }

    public void SetSettings(bool parserEnabled, string[] monitoredPorts)
    {
        _jobParserEnabled = parserEnabled;
        _printerMonitor.SetMonitoredPorts(monitoredPorts);
    }

    private async Task OnJobStateChangedAsync(Job job)
    {
        try
        {
            var printer = _printerMonitor.GetObservedPrinter(job.PrinterName);
            if (printer == null)
            {
                _logger.LogDebug("Job on a printer that is not observed. | JobId={Id} | Printer={PrinterName}", job.Id, job.PrinterName);
                return;
            }

            switch (job.State)
            {
                // A job arrives pending, or held when submitted by Create-Job and Send-Document; our own
                // hold and release bring it back as held and pending: it is checked once.
                case JobState.Pending or JobState.PendingHeld when _checkedJobs.TryAdd(job.Id, job):
                    await CheckJobAsync(job, printer);
                    break;
                case JobState.Completed:
                    _checkedJobs.TryRemove(job.Id, out _);
                    await FillJobAttributesAsync(job, printer);
                    _accountJob(job);
                    break;
                case JobState.Canceled or JobState.Aborted:
                    _checkedJobs.TryRemove(job.Id, out _);
                    break;
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Processing job notification failed. | JobId={Id} | Printer={PrinterName}", job.Id, job.PrinterName);
        }
    }

    private async Task CheckJobAsync(Job job, Printer printer)
    {
        await _jobApi.PauseJobAsync(job, printer);
        await FillJobAttributesAsync(job, printer);
        if (_jobParserEnabled)
        {
            job.JobInfo = await ParseJobAsync(job, printer);
        }

        if (await _canPrintJob(job))
        {
            await _jobApi.ReleaseJob(job, printer);
        }
        else
        {
            await _jobApi.CancelJob(job, printer);
        }
    }

    private async Task FillJobAttributesAsync(Job job, Printer printer)
    {
        var attributes = await _jobApi.GetJobAttributes(job, printer);
        if (attributes != null)
        {
            job.UserName = attributes.JobOriginatingUserName;
            job.Size = (attributes.JobKOctets ?? 0) * 1024L;
        }
    }

    /// <summary>
    /// The document may still be arriving when the job is created, so fetching it is retried.
    /// </summary>
    private async Task<JobInfo> ParseJobAsync(Job job, Printer printer)
    {
        string file;
        try
        {
            file = await Retry.DoAsync(async () => await _jobApi.GetJobFile(job, printer) ?? throw new InvalidOperationException("Job file not available."),
                TimeSpan.FromSeconds(1));
        }
        catch (Exception e)
        {
            _logger.LogWarning("Job file not obtained, job is not parsed. | JobId={Id} | Error={Message}", job.Id, e.Message);
            return null;
        }

        try
        {
            var jobInfo = _jobParser.ParseJob(file);
            // A printer without colour prints every page in mono.
            var printerAttributes = await PrinterApi.GetPrinterAttributeAsync(printer, _logger);
            if (printerAttributes?.Sections.SelectMany(x => x.Attributes).FirstOrDefault(x => x.Name == "color-supported")?.Value is false)
            {
                jobInfo.ForceMono = true;
            }

            return jobInfo;
        }
        catch (Exception e)
        {
            _logger.LogWarning("Parsing job failed. | JobId={Id} | Error={Message}", job.Id, e.Message);
            return null;
        }
        finally
        {
            File.Delete(file);
        }
    }
}
