using System.Collections.Concurrent;
using System.Runtime.Versioning;
using DesktopClient.Service.JobProcessor.JobParser;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32.SafeHandles;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace DesktopClient.PrintMonitor.Windows;

/// <summary>
/// Watches the spooler's job changes on local printers whose port starts with a monitored port: a new job is
/// paused, checked once spooling ends, then resumed or deleted; an accepted job is accounted once printed.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class WindowsPrintMonitor : IPrintMonitor, IDisposable
{
    private const uint PrinterAllAccess = 0x000F000C;
    private readonly Func<ILocalPrintMonitoringJob, Task<bool>> _canPrintJob;
    private readonly Action<ILocalPrintMonitoringJob> _accountJob;
    private readonly ILogger _logger;
    private readonly IJobParser _jobParser;
    private readonly IOptions<SpoolerOptions> _spoolerOptions;
    private readonly ConcurrentDictionary<uint, Job> _jobs = new();
    private readonly AutoResetEvent _restart = new(false);
    private bool _jobParserEnabled;
    private string[] _monitoredPorts;
    private Spooler _spooler;
    private CancellationTokenSource _cts;
    private Task _watcher;

    public WindowsPrintMonitor(
        Func<ILocalPrintMonitoringJob, Task<bool>> canPrintJob,
        Action<ILocalPrintMonitoringJob> accountJob,
        ILogger logger,
        IJobParser jobParser,
        bool jobParserEnabled,
        string[] monitoredPorts,
        IOptions<SpoolerOptions> spoolerOptions)
    {
        _canPrintJob = canPrintJob;
        _accountJob = accountJob;
        _logger = logger;
        _jobParser = jobParser;
        _jobParserEnabled = jobParserEnabled;
        _monitoredPorts = monitoredPorts;
        _spoolerOptions = spoolerOptions;
    }

    public Task StartAsync()
    {
        _spooler ??= new Spooler(_logger, _spoolerOptions);
        _spooler.SpoolerServiceRestarted += OnSpoolerServiceRestarted;
        _spooler.EnsureSpoolerIsRunning(TimeSpan.FromSeconds(30));
        _cts = new CancellationTokenSource();
        _watcher = Task.Factory.StartNew(() => Watch(_cts.Token), TaskCreationOptions.LongRunning);
        return Task.CompletedTask;
    }

    public async Task StopAsync()
    {
        _spooler.SpoolerServiceRestarted -= OnSpoolerServiceRestarted;
        await _cts.CancelAsync();
        await _watcher;
        _cts.Dispose();
    }

    public void SetSettings(bool parserEnabled, string[] monitoredPorts)
    {
        _jobParserEnabled = parserEnabled;
        _monitoredPorts = monitoredPorts;
    }

    private void OnSpoolerServiceRestarted(object sender, EventArgs e) => _restart.Set();

    /// <summary>
    /// Waits on the local server's job change notification; a spooler restart reopens it.
    /// </summary>
    private void Watch(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            var defaults = new PRINTER_DEFAULTS { DesiredAccess = (ACCESS_MASK)PrinterAllAccess };
            if (!OpenPrinter(null, out var server, defaults))
            {
                _logger.LogError("Opening local print server failed. | Error={Error}", Utils.LastError());
                ct.WaitHandle.WaitOne(TimeSpan.FromSeconds(5));
                continue;
            }

            var change = FindFirstPrinterChangeNotification(server, PRINTER_CHANGE.PRINTER_CHANGE_JOB);
            if (change.IsInvalid)
            {
                _logger.LogError("Subscribing to spooler job changes failed. | Error={Error}", Utils.LastError());
                server.Dispose();
                ct.WaitHandle.WaitOne(TimeSpan.FromSeconds(5));
                continue;
            }

            using var changed = new EventWaitHandle(false, EventResetMode.AutoReset) { SafeWaitHandle = new SafeWaitHandle(change.DangerousGetHandle(), false) };
            ScanJobs();
            while (WaitHandle.WaitAny([changed, ct.WaitHandle, _restart]) == 0)
            {
                FindNextPrinterChangeNotification(change, out _);
                ScanJobs();
            }

            change.Dispose();
            server.Dispose();
        }
    }

    private bool IsMonitored(PRINTER_INFO_5 printer) =>
        _monitoredPorts == null || _monitoredPorts.Length == 0 ||
        _monitoredPorts.Any(port => printer.pPortName?.StartsWith(port, StringComparison.OrdinalIgnoreCase) == true);

    private void ScanJobs()
    {
        var seen = new HashSet<uint>();
        try
        {
            foreach (var printer in EnumPrinters<PRINTER_INFO_5>(PRINTER_ENUM.PRINTER_ENUM_LOCAL).Where(IsMonitored))
            {
                var defaults = new PRINTER_DEFAULTS { DesiredAccess = (ACCESS_MASK)PrinterAllAccess };
                if (!OpenPrinter(printer.pPrinterName, out var handle, defaults))
                {
                    _logger.LogWarning("Opening printer failed. | Printer={PrinterName} | Error={Error}", printer.pPrinterName, Utils.LastError());
                    continue;
                }

                try
                {
                    foreach (var info in EnumJobs<JOB_INFO_2>(handle))
                    {
                        seen.Add(info.JobId);
                        UpdateJob(handle, info);
                    }
                }
                finally
                {
                    handle.Dispose();
                }
            }

            // A job gone from the queue was printed unless it was last seen being deleted without printing.
            foreach (var job in _jobs.Values.Where(x => !seen.Contains(x.Id)))
            {
                _jobs.TryRemove(job.Id, out _);
                if (job.Status.HasFlag(JOB_STATUS_DISPLAY.PRINTED) || !job.Status.HasFlag(JOB_STATUS_DISPLAY.DELETING))
                {
                    Account(job);
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Enumerating spooler jobs failed.");
        }
    }

    private void UpdateJob(SafeHPRINTER printer, JOB_INFO_2 info)
    {
        if (!_jobs.TryGetValue(info.JobId, out var job))
        {
            job = new Job(info.JobId, _logger) { Created = info.Submitted.ToDateTime(DateTimeKind.Utc).ToLocalTime() };
            _jobs[info.JobId] = job;
            if (!SetJob(printer, info.JobId, 0, IntPtr.Zero, JOB_CONTROL.JOB_CONTROL_PAUSE))
            {
                _logger.LogWarning("Pausing job failed. | JobId={Id} | Error={Error}", info.JobId, Utils.LastError());
            }
        }

        job.PrinterName = info.pPrinterName;
        job.UserName = info.pUserName;
        job.Name = info.pDocument;
        job.Size = info.Size;
        job.Status = (JOB_STATUS_DISPLAY)info.Status;

        if (!job.Checked && !job.Status.HasFlag(JOB_STATUS_DISPLAY.SPOOLING))
        {
            job.Checked = true;
            Task.Run(() => CheckJobAsync(job));
        }

        if (job.Accepted == true && job.Status.HasFlag(JOB_STATUS_DISPLAY.PRINTED))
        {
            Account(job);
        }
    }

    private async Task CheckJobAsync(Job job)
    {
        try
        {
            if (_jobParserEnabled && _spooler.GetSpoolFile(job, out var spoolFile))
            {
                job.JobInfo = _jobParser.ParseJob(spoolFile.FullName);
            }
        }
        catch (Exception e)
        {
            job.Log($"parsing failed: {e.Message}");
        }

        bool accepted;
        try
        {
            accepted = await _canPrintJob(job);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Checking job failed. | JobId={Id}", job.Id);
            accepted = false;
        }

        job.Accepted = accepted;
        job.Log(accepted ? "accepted" : "refused");
        var defaults = new PRINTER_DEFAULTS { DesiredAccess = (ACCESS_MASK)PrinterAllAccess };
        var done = OpenPrinter(job.PrinterName, out var handle, defaults)
                   && SetJob(handle, job.Id, 0, IntPtr.Zero, accepted ? JOB_CONTROL.JOB_CONTROL_RESUME : JOB_CONTROL.JOB_CONTROL_DELETE);
        if (!done)
        {
            _logger.LogWarning("{Action} job failed. | JobId={Id} | Error={Error}", accepted ? "Resuming" : "Deleting", job.Id, Utils.LastError());
            if (!accepted)
            {
                _spooler.Delete(job);
            }
        }

        handle.Dispose();
    }

    private void Account(Job job)
    {
        if (job.Accepted != true || job.Accounted)
        {
            return;
        }

        job.Accounted = true;
        _accountJob(job);
    }

    public void Dispose()
    {
        _spooler?.Dispose();
        _restart.Dispose();
    }
}
