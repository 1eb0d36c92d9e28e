/*
 * Connects a Windows print monitor to local job accounting. The monitor gets two callbacks for
 * each job id. CanPrintJobAsync asks the user policy service, over an IPC proxy under the sender's
 * identity, whether the job may print and fills in its account data. AccountJob hands the job over
 * for accounting. The two callbacks can arrive in either order, so three dictionaries guarded by
 * _lock match them by id before a job goes to LocalJobManager. Option changes start, stop or
 * reconfigure the monitor. The monitor writes to its own Serilog log file.
 */
using DesktopClient.Ipc.Server.Services;
using DesktopClient.PrintMonitor;
using DesktopClient.PrintMonitor.Windows;
using DesktopClient.Service.JobProcessor.JobParser;
using DesktopClient.Service.Notifications;
using DesktopClient.Shared.Models.Services.LocalJob;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Sellerex.Async;
using Sellerex.Options;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using DesktopClient.Shared.Models;
using Serilog;
using Serilog.Core;

namespace DesktopClient.Service.Jobs.LocalJobs;

internal sealed class LocalPrintMonitoringProxy : IDisposable, IStartableService
{

    private readonly ILogger _logger;
    private readonly LocalJobManager _localJobManager;
    private readonly ICallerProxy<ILocalJobService> _localJobServiceProxy;
    private readonly IDisposable _optionsChanged;
    private readonly DesktopClient.PrintMonitor.PrintMonitor _monitor;
    /// <summary>
    /// Approved jobs whose accounting callback has not yet arrived.
    /// </summary>
    private readonly Dictionary<uint, LocalJob> _processedJobs = new();
    /// <summary>
    /// Jobs whose policy request is still running.
    /// </summary>
    private readonly Dictionary<uint, LocalJob> _processingJobs = new();
    /// <summary>
    /// Accounting callbacks that arrived while their job was still in _processingJobs.
    /// </summary>
    private readonly Dictionary<uint, LocalJob> _pendingJobsForAccounting = new();
    /// <summary>
    /// Guards all three dictionaries. It is held only for short synchronous work.
    /// </summary>
    private readonly object _lock = new ();
    /// <summary>
    /// Allows only one policy request at a time across all jobs.
    /// </summary>
    private readonly AsyncLock _asyncLock = new ();
    /// <summary>
    /// Replaced by OnOptionsChanged; ProcessJobRequestAsync reads its ReleaseConditions.
    /// </summary>
    private LpmOptions _options;
    private readonly NotificationProxy _notificationProxy;

    public LocalPrintMonitoringProxy(ILogger<LocalPrintMonitoringProxy> logger,
        ICallerProxy<ILocalJobService> localJobServiceProxy,
        LocalJobManager jobManager,
        IJobParser jobParser,
        NotificationProxy notificationProxy,
        OptionsMonitorExtended<LpmOptions> optionsMonitor,
        IOptions<DesktopClient.Shared.Configuration.Options.StorageOptions> storageOptions,
        IConfiguration configuration
    )
    {
        _logger = logger;
        _localJobManager = jobManager;
        _localJobServiceProxy = localJobServiceProxy;
        // The subscription is released in Dispose.
        _optionsChanged = optionsMonitor.OnChange(OnOptionsChanged);
        _options = optionsMonitor.CurrentValue;
        _notificationProxy = notificationProxy;
        
        // With daily rolling, Serilog adds the date to this file name before the extension.
        var logFile = Path.Combine(storageOptions.Value.DataApplicationLogFolder, "Lpm-.txt");

        var loggerFactory = new Serilog.Extensions.Logging.SerilogLoggerFactory(InitLogger(configuration, logFile));
        // The spool cleanup settings are read only here. OnOptionsChanged passes on only the
        // parser flag and the ports.
        _monitor = new (CanPrintJobAsync,
            AccountJob,
            loggerFactory.CreateLogger<DesktopClient.PrintMonitor.PrintMonitor>(),
            jobParser,
            true,
            optionsMonitor.CurrentValue.MonitoredPorts,
            Options.Create(new SpoolerOptions
            {
                CleanFilesOlderThan = _options.CleanFilesOlderThan,
                CleanUpSpoolFolderPeriod = _options.CleanUpSpoolFolderPeriod
            }));
    }

    /// <summary>
    /// The job is marked as processing before waiting for the async lock, so an AccountJob call
    /// arriving during the wait is parked as pending and not accounted on its own.
    /// </summary>
    private async Task<bool> CanPrintJobAsync(ILocalPrintMonitoringJob localJob)
    {
        LocalJob job = ConvertLpmJobToLocal(localJob);

        lock (_lock)
        {
            _processingJobs[localJob.Id] = job;
        }
        
        using (await _asyncLock.LockAsync().ConfigureAwait(false))
        {
            await ProcessJobRequestAsync(localJob, job).ConfigureAwait(false);
        }

        await FinalizeJobProcessingAsync(localJob.Id, job).ConfigureAwait(false);

        // A failed policy call sets AccountingError, so that job is also refused.
        return job.ReasonForRejection == RejectReason.Ok;
    }

    private async Task ProcessJobRequestAsync(ILocalPrintMonitoringJob localJob, LocalJob job)
    {
        _logger.LogDebug("Calling user policy service. | Id={Id} | Sender={Sender}", localJob.Id, job.Sender);
        PrintJobResponse response;

        try
        {
            // A failed call sets AccountingError and copies no account data into the job.
            response = await _localJobServiceProxy.CallAsync(job.Sender, x => x.PrintJobRequest(job, _options.ReleaseConditions)).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            job.ReasonForRejection = RejectReason.AccountingError;
            _logger.LogError(ex, "Couldn't obtain information if job can be released. | JobId={Id} | Sender={Sender} | Error={Message}", localJob.Id, job.Sender, ex.Message);
            return;
        }

        _logger.LogDebug("User policy response received. | Id={Id} | Sender={Sender} | Response={Response}", localJob.Id, job.Sender, JsonConvert.SerializeObject(response));

        // These values are later used for accounting, and UserName is used for the rejection
        // notification.
        job.AccountReference = response.AccountReference;
        job.UserId = response.UserId;
        job.ProjectId = response.ProjectId;
        job.ReasonForRejection = response.RejectReason;
        job.UserName = response.UserName;
    }

    /// <summary>
    /// Under the lock there are three outcomes. If AccountJob already arrived, the merged job is
    /// queued whatever the reason. A real rejection is queued at once. An Ok job is parked in
    /// _processedJobs. An AccountingError job is neither queued nor kept. In every case the id then
    /// leaves _processingJobs.
    /// </summary>
    private Task FinalizeJobProcessingAsync(uint jobId, LocalJob job)
    {
        lock (_lock)
        {
            if (TryTakeJobForAccounting(jobId, job, out var finalJob))
            {
                _localJobManager.EnqueueLocalJob(finalJob!);
            }
            else if (job.ReasonForRejection != RejectReason.Ok && job.ReasonForRejection != RejectReason.AccountingError)
            {
                _localJobManager.EnqueueLocalJob(job);
            }
            else if (job.ReasonForRejection == RejectReason.Ok)
            {
                _processedJobs.Add(jobId, job);
            }

            _processingJobs.Remove(jobId);
        }

        // The notification is sent outside the lock. It goes to the user name from the policy
        // response.
        if (job.ReasonForRejection != RejectReason.Ok && job.ReasonForRejection != RejectReason.AccountingError)
        {
            // The lookup assumes every reason other than Ok and AccountingError is mapped.
            var (title, body) = TranslationsConstants.RejectReason2TranslationKey[job.ReasonForRejection.Value];
            return _notificationProxy.SendNotificationAsyncWithoutThrow(job.UserName, title, body, job.Name);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Tries to take job from <see cref="_pendingJobsForAccounting"/> and sets <see cref="LocalJob"/> into <see cref="finalJobForAccounting"/> output variable.
    /// </summary>
    /// <param name="jobId">Printing job Id.</param>
    /// <param name="processingJob">Job under processing.</param>
    /// <param name="finalJobForAccounting">Final job in case of successful take.</param>
    /// <returns>True if job is in pending collection; False otherwise.</returns>
    private bool TryTakeJobForAccounting(uint jobId, LocalJob processingJob, out LocalJob? finalJobForAccounting)
    {
        finalJobForAccounting = null;
        if (_pendingJobsForAccounting.TryGetValue(jobId, out LocalJob? receivedJob))
        {
            // The processing job keeps the policy data, and the pending copy only fills its unset
            // fields.
            UpdateJobProperties(processingJob, receivedJob);
            _pendingJobsForAccounting.Remove(jobId);
            finalJobForAccounting = processingJob;
        }

        return finalJobForAccounting != null;
    }

    /// <summary>
    /// Tries to take job from <see cref="_processingJobs"/> or from <see cref="_processedJobs"/>. If not found, the job is added to <see cref="_pendingJobsForAccounting"/>.
    /// </summary>
    /// <param name="job">New job</param>
    /// <param name="localJob">Out parameter for successfully found (or created) local job.</param>
    /// <returns>True if job is ready for accounting; false otherwise.</returns>
    private bool TryTakeJobForAccounting(ILocalPrintMonitoringJob job, out LocalJob? localJob)
    {
        // Dictionary.Add throws if the same id is already pending.
        if (_processingJobs.ContainsKey(job.Id))
        {
            // sent to accounting while being processed
            _pendingJobsForAccounting.Add(job.Id, ConvertLpmJobToLocal(job));
            localJob = null;
        }
        else if (_processedJobs.TryGetValue(job.Id, out localJob))
        {
            _processedJobs.Remove(job.Id);
            UpdateJobProperties(localJob, ConvertLpmJobToLocal(job));
        }
        else
        {
            // client didn't accept print
            localJob = ConvertLpmJobToLocal(job);
        }

        return localJob != null;
    }

    /// <summary>
    /// Copy missing properties from <paramref name="source"/> to <paramref name="target"/>
    /// </summary>
    /// <param name="target"></param>
    /// <param name="source"></param>
    private static void UpdateJobProperties(LocalJob target, LocalJob source)
    {
        // Only null fields are filled. Created is replaced only when it is unset
        // (DateTime.MinValue). Sender, Size and JobInfo are not copied.
        target.UserName ??= source.UserName;
        target.PrinterName ??= source.PrinterName;
        target.Name ??= source.Name;
        target.Created = target.Created == DateTime.MinValue ? source.Created : target.Created;
    }

    private void AccountJob(ILocalPrintMonitoringJob job)
    {
        lock (_lock)
        {
            // Queueing happens inside the lock, so the dictionaries cannot change between the
            // lookup and the enqueue.
            if (TryTakeJobForAccounting(job, out LocalJob? jobToAccount))
            {
                _localJobManager.EnqueueLocalJob(jobToAccount!);
            }
        }
    }

    /// <summary>
    /// When disabled, the monitor is stopped if it is running, and nothing else changes. When
    /// enabled, the parser flag and ports are applied first, and then the monitor starts if it is
    /// stopped.
    /// </summary>
    private void OnOptionsChanged(LpmOptions options)
    {
        _options = options;

        if (!options.Enabled && _monitor.Running)
        {
            _monitor.Stop();
            return;
        }

        if (!options.Enabled)
        {
            return;
        }

        _monitor.SettingsChanged(options.JobParser, options.MonitoredPorts);

        if (options.Enabled && !_monitor.Running)
        {
            _monitor.Start();
        }
    }

    private Logger InitLogger(IConfiguration configuration, string logFile)
    {
        // Log files roll daily and at 10 MB, and at most 7 are kept. Minimum levels and other
        // sinks come from configuration.
        return new LoggerConfiguration()
            .ReadFrom.Configuration(configuration)
            .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss.fff} {Level} {ThreadId}] {Message:lj}{NewLine}{Exception}")
            .WriteTo.File(
                logFile,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                fileSizeLimitBytes: 10485760,
                shared: false,
                rollingInterval: RollingInterval.Day,
                rollOnFileSizeLimit: true,
                retainedFileCountLimit: 7)
            .Enrich.FromLogContext()
            .Enrich.WithThreadId()
            .CreateLogger();
    }

    public Task StartAsync(CancellationToken ct)
    {
        // If the monitor is disabled at startup, it can still start later through
        // OnOptionsChanged.
        if (_options.Enabled)
        {
            _logger.LogInformation("Starting local print monitoring...");
            _monitor.Start();
        }

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken ct)
    {
        if (_monitor.Running)
        {
            _logger.LogInformation("Stopping local print monitoring...");
            _monitor.Stop();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Sender is the monitor's user name, and Computer is this host's name in upper case. The
    /// policy fields stay at their defaults until ProcessJobRequestAsync fills them.
    /// </summary>
    private static LocalJob ConvertLpmJobToLocal(ILocalPrintMonitoringJob job)
    {
        return new LocalJob
        {
            Name = job.Name,
            Sender = job.UserName,
            Computer = Dns.GetHostName().ToUpper(CultureInfo.InvariantCulture),
            Size = job.Size,
            JobInfo = job.JobInfo,
            Created = job.Created,
            PrinterName = job.PrinterName,
            Source = LocalJobSource.SpoolFileWin
        };
    }

    public void Dispose()
    {
        // Unsubscribing first stops option changes from restarting a disposed monitor.
        _optionsChanged.Dispose();
        _monitor.Dispose();
    }
}

/// <summary>
/// Local print monitoring options.
/// </summary>
internal class LpmOptions : IEquatable<LpmOptions>
{
    /// <summary>
    /// Flag if Local print monitoring should be enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Array of monitored ports used for printing.
    /// </summary>
    public string[] MonitoredPorts { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Conditions when print job should be accounted locally.
    /// </summary>
    public ReleaseConditions ReleaseConditions { get; set; }

    /// <summary>
    /// Passed to the monitor's SettingsChanged on each enabled option change.
    /// </summary>
    public bool JobParser { get; set; }
    
    /// <summary>
    /// Time period to clean up Windows spool folder
    /// </summary>
    public TimeSpan CleanUpSpoolFolderPeriod { get; set; } = TimeSpan.FromHours(4);

    /// <summary>
    /// Lifetime of files in Windows spool folder
    /// </summary>
    public TimeSpan CleanFilesOlderThan { get; set; } = TimeSpan.FromDays(5);

    public override bool Equals(object? obj)
    {
        return Equals(obj as LpmOptions);
    }

    public bool Equals(LpmOptions? other)
    {
        // Ports compare element by element in order. The spool cleanup periods are not compared.
        return other is not null &&
               Enabled == other.Enabled &&
               MonitoredPorts.SequenceEqual(other.MonitoredPorts) &&
               ReleaseConditions == other.ReleaseConditions &&
               JobParser == other.JobParser;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Enabled, MonitoredPorts, ReleaseConditions, JobParser);
    }

    public static bool operator ==(LpmOptions? left, LpmOptions? right)
    {
        // The default comparer treats two nulls as equal and null versus non-null as unequal.
        return EqualityComparer<LpmOptions>.Default.Equals(left, right);
    }

    public static bool operator !=(LpmOptions? left, LpmOptions? right)
    {
        return !(left == right);
    }
}
