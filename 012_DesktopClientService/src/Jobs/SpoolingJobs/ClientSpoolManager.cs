/*
 * Keeps spooled print jobs on this machine after registering them on the print server, and hands
 * their data over when a release asks for them. New jobs go through PreProcessJobAsync, which
 * makes room and parses them, and then TryCreateJobOnServerAsync, which stores the server id and
 * puts them in the releasable list. One lock guards that list, which is shared by the release
 * calls, a 12-hour expiry timer, a handler for server-side deletions and the storage limit check.
 * Jobs removed by expiry or the storage limit are saved as DeletePending and queued for the
 * server. Releasing marks a job Locked until FinishReleasing returns it to Ready or deletes it.
 */
using DesktopClient.Service.Exceptions;
using DesktopClient.Service.Jobs.FallbackPrinting;
using DesktopClient.Service.Jobs.Storage;
using DesktopClient.Service.JobProcessor;
using DesktopClient.Service.Notifications;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Nito.AsyncEx;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Exceptions;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.Messages.Topics.JobStateChanged;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DesktopClient.Ipc.Server.Services;
using DesktopClient.Shared.Services.JobAuthenticationService;
using Nito.AsyncEx.Synchronous;
using System.IO;

namespace DesktopClient.Service.Jobs.SpoolingJobs;

class ClientSpoolManager : JobManager
{
    private readonly DesktopClient.Shared.RestApi.RestClientApiV3PrintServer _restApiClient;
    /// <summary>
    /// Resolved only on first use, when a job is parsed.
    /// </summary>
    private readonly Lazy<JobProcessor.JobProcessor> _jobProcessor;
    private readonly System.Timers.Timer _expirationChecker;
    private readonly IPrintServerMessagingClient _messagingClient;
    /// <summary>
    /// Jobs known to the server whose data is kept here, in state Ready or Locked; read and changed
    /// only under _lock.
    /// </summary>
    private readonly List<SpoolJob> _readyReleasingJobs = new();
    /// <summary>
    /// Needed because the timer's Elapsed handler and the messaging callback can run on other
    /// threads than the release calls.
    /// </summary>
    private readonly object _lock = new();
    private readonly AppOptions _appOptions;
    private IDisposable _jobDeletedSubscription;

    public ClientSpoolManager(
        ILogger<ClientSpoolManager> logger,
        IOptionsMonitor<SpoolingJobsOptions> spoolingJobsOptions,
        IOptionsMonitor<AppOptions> appOptions,
        Lazy<JobProcessor.JobProcessor> jobProcessor,
        JobStorage jobStorage,
        FallbackManager fallbackManager,
        RestClientApiV3PrintServer restApiClient,
        NotificationProxy notificationProxy,
        IPrintServerMessagingClient messagingClient,
        IHostnameProvider hostnameProvider,
        ICallerProxy<IJobAuthenticateService> jobAuthenticateService,
        ILocalPublisher localPublisher,
        IUsernameFormatter userNameFormatter = null) :
        base(logger, jobStorage, fallbackManager, notificationProxy, userNameFormatter, spoolingJobsOptions,
            jobAuthenticateService, localPublisher, hostnameProvider)
    {
        _jobProcessor = jobProcessor;
        _restApiClient = restApiClient;

        // Elapsed fires every 12 hours, but not before the first interval has passed.
        _expirationChecker = new System.Timers.Timer(TimeSpan.FromHours(12).TotalMilliseconds);
        _expirationChecker.Elapsed += OnExpirationCheckerElapsed;
        _messagingClient = messagingClient;
        // Read once here, while _options is read again at each use, so its later changes are seen.
        _appOptions = appOptions.CurrentValue;
    }

    public override async Task StartAsync(System.Threading.CancellationToken ct)
    {
        await base.StartAsync(ct);

        // Runs the expiry check at once, since the timer's first tick comes only after 12 hours.
        OnExpirationCheckerElapsed(null, null);
        _expirationChecker.Start();

        // The topic limits messages to jobs deleted on the server for this computer's hostname.
        _jobDeletedSubscription = _messagingClient.Subscribe<JobStateChanged>(
            new JobStateChangedTopic(newState: DesktopClient.Shared.RestApi.Models.Jobs.JobState.Deleted, computer: HostnameProvider.Hostname()),
            OnJobDeleted
        );
    }

    public override async Task StopAsync(System.Threading.CancellationToken ct)
    {
        // Stopped before the base shutdown, so no expiry pass or deletion message acts on jobs
        // while the base class stops.
        _expirationChecker.Stop();
        _jobDeletedSubscription?.Dispose();
        await base.StopAsync(ct);
    }

    private void OnJobDeleted(JobStateChanged message)
    {
        lock (_lock)
        {
            // Matches on the server id from the message, whatever the job's local state.
            var job = _readyReleasingJobs.Find(x => x.ServerId == message.JobId);
            if(job == null) return;
            _logger.LogInformation("Job deleted on print server. Deleting local data. | Uuid={Uuid} | ServerId={ServerId}",
                job.Uuid, job.ServerId);
            _readyReleasingJobs.Remove(job);
            _jobStorage.DeleteJob(job, false);
        }
    }

    private void OnExpirationCheckerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        lock (_lock)
        {
            // A job is expired once its creation time is more than DeleteJobsAfterDays days before
            // now. For example, with 7 days, a job created 8 days ago goes and one created 6 days
            // ago stays. Locked jobs being released are never expired.
            var expiredjobs = _readyReleasingJobs.Where(x => x.State != JobState.Locked &&
                                                              x.Created < (DateTime.Now -
                                                                          TimeSpan.FromDays(_options.CurrentValue
                                                                              .DeleteJobsAfterDays))).ToList();

            foreach (var job in expiredjobs)
            {
                _logger.LogInformation("Removing job due to the expiration timeout. | Uuid={Uuid} | Created={Created}",
                    job.Uuid, job.Created);
                // The DeletePending state is saved before the job is queued, so a restart finds it
                // in that state and LoadJobs queues it again.
                job.State = JobState.DeletePending;
                _jobStorage.UpdateJobMetadata(job);
                _readyReleasingJobs.Remove(job);
                EnqueueServerJob(job);
            }
        }
    }

    protected override void LoadJobs()
    {
        var jobs = _jobStorage.GetSpoolJobs();
        // Avoids enumerating the storage result more than once.
        var jobSpoolJobs = jobs as SpoolJob[] ?? jobs.ToArray();
        if (!jobSpoolJobs.Any()) return;
        _logger.LogDebug("Restoring jobs... | Count={JobsCount}", jobSpoolJobs.Count());

        // Jobs left in an unfinished state or waiting for deletion go back to the server queue.
        // Ready jobs become releasable again. Jobs in any other state, such as Locked, are not
        // restored.
        foreach (var job in jobSpoolJobs)
            switch (job.State)
            {
                case JobState.Unknown:
                    job.State = JobState.Pending;
                    // Unknown is turned into Pending in memory before it is queued.
                    EnqueueServerJob(job);
                    break;
                case JobState.Pending:
                case JobState.ReadyToSendToPrintServer:
                case JobState.FallbackPrinting:
                case JobState.DeletePending:
                    EnqueueServerJob(job);
                    break;
                case JobState.Ready:
                    _readyReleasingJobs.Add(job);
                    break;
            }

        // A growth of zero only checks the restored ready jobs, for example after the limit was
        // lowered.
        CheckStorageLimits(0);
    }

    /// <summary>
    /// Registers the job on the print server; its data stays here until the server asks for it.
    /// </summary>
    protected override async Task<CreateJobOnServerResult> TryCreateJobOnServerAsync(SpoolJob job, System.Threading.CancellationToken ct)
    {
        try
        {
            // The state must be Ready before AddReadyJob, which throws for any other state.
            job.ServerId = (await _restApiClient.CreateJob(job, ct).ConfigureAwait(false)).Id;
            job.State = JobState.Ready;
            AddReadyJob(job);
            _logger.LogInformation("Job created on the server. | Uuid={Uuid} | ServerId={ServerId}", job.Uuid, job.ServerId);
            return CreateJobOnServerResult.Success;
        }
        catch (Exception ex)
        {
            // Any exception, including one raised by cancellation, is reported as Failed and not
            // thrown.
            _logger.LogWarning("Creating job on print server failed. | Uuid={Uuid} | Error={Message}", job.Uuid, ex.Message);
            return CreateJobOnServerResult.Failed;
        }
    }

    protected override Task<bool> PreProcessJobAsync(SpoolJob job)
    {
        // Room is made for the incoming job before it is counted, so the new job cannot be evicted
        // by its own check.
        CheckStorageLimits(job.Size);

        if (job.ParserResult == ParserResult.NotParsed)
        {
            // ParseJob logs the error itself, so a failure here only turns into a false result.
            try { ParseJob(job); }
            catch { return Task.FromResult(false); }
            
            _logger.LogInformation("Job parsed. | Uuid={Uuid} | JobInfo={JobInfo}",
                job.Uuid, JsonConvert.SerializeObject(job.JobInfo));
        }
        
        // Saves the parse result, so a job that is already parsed is not parsed again after a
        // restart.
        _jobStorage.UpdateJobMetadata(job);
        
        return Task.FromResult(true);
    }

    private void CheckStorageLimits(long growthSize)
    {
        var jobsSize = 0ul;
        lock (_lock)
            foreach (var job in _readyReleasingJobs.Where(x => x.State != JobState.Locked))
                jobsSize += (ulong)job.Size;

        var storageSize = jobsSize + (ulong)growthSize;
        // The cast to ulong comes before the multiplication, so large limits do not overflow. For
        // example, 5000 MB gives 5,242,880,000 bytes, which is beyond the int range.
        var maxSizeInBytes = (ulong)_options.CurrentValue.MaxSizeOfJobsInMB * 1024 * 1024;
        // A limit of zero turns the check off. A total exactly equal to the limit still triggers
        // eviction.
        if (storageSize < maxSizeInBytes || _options.CurrentValue.MaxSizeOfJobsInMB == 0)
            return;

        _logger.LogWarning(
            "Job storage folder is over limit. Going to remove some jobs. | Limit={Limit} MB | FolderSize={FolderSize} MB | NeededTotal={TotalSize} MB",
            _options.CurrentValue.MaxSizeOfJobsInMB, jobsSize / 1024 / 1024, storageSize / 1024 / 1024);

        lock (_lock)
            foreach (var job in _readyReleasingJobs.Where(x => x.State != JobState.Locked).OrderBy(x => x.Created))
            {
                //Check size
                storageSize -= (ulong)job.Size;
                _logger.LogWarning(
                    "Removing job due to the job storage limit. | Uuid={Uuid} | ServerId={ServerId}",
                    job.Uuid, job.ServerId);

                //Delete from server
                job.State = JobState.DeletePending;
                _jobStorage.UpdateJobMetadata(job);
                EnqueueServerJob(job);
                _readyReleasingJobs.Remove(job);

                if (storageSize < maxSizeInBytes) break;
            }
    }

    public SpoolJob GetJobForReleasing(string jobUuid)
    {
        lock (_lock)
        {
            // An unknown uuid, including one already deleted or expired, ends in
            // JobNotFoundException.
            var job = _readyReleasingJobs.Find(x => x.Uuid == jobUuid) ?? 
                      throw new JobNotFoundException("Job not found.");

            if (job.ParserResult == ParserResult.NotParsed)
            {
                // Jobs that were not parsed on intake are parsed here. A parse failure leaves the
                // job unlocked and is thrown to the caller.
                ParseJob(job);
                _jobStorage.UpdateJobMetadata(job);
            }
            
            // Locked keeps the job out of expiry and storage limit eviction. The job stays in the
            // list until FinishReleasing.
            job.State = JobState.Locked;
            return job;
        }
    }

    private void ParseJob(SpoolJob job)
    {
        try
        {
            // The path returned by the parser is deleted at once, and only the metadata from the
            // out parameter is kept.
            File.Delete(_jobProcessor.Value.Parser.ParseWithMetadata(job.File, out var jobInfo));

            job.JobInfo = jobInfo;
            job.ParserResult = ParserResult.Successful;
        }
        catch (Exception ex)
        {
            _logger.LogError("Job parsing failed, job discarded. | Uuid={Uuid} | Error={Message}", job.Uuid, ex.Message);
            // ParserResult keeps its old value on failure, and callers decide what to do with the
            // job.
            throw;
        }
    }

    /// <summary>
    /// With delete set, the job leaves the releasable list and its local data is removed. Otherwise
    /// it returns to Ready and becomes subject to expiry and storage limits again.
    /// </summary>
    public void FinishReleasing(SpoolJob job, bool delete)
    {
        lock (_lock)
        {
            if (delete)
            {
                // Remove has no effect if the job is not in the list, but DeleteJob is still
                // called.
                _readyReleasingJobs.Remove(job);
                _jobStorage.DeleteJob(job, false);
            }
            else
                job.State = JobState.Ready;
        }
    }

    /// <summary>
    /// Adds job to _readyReleasingJobs
    /// </summary>
    internal void AddReadyJob(SpoolJob spoolJob)
    {
        // Only Ready jobs may enter the releasable list, which keeps the state checks in expiry
        // and storage limits consistent.
        if (spoolJob.State != JobState.Ready) throw new InvalidOperationException();
        // Taken after the state check, so a non-Ready job throws without waiting for the lock.
        lock (_lock)
        {
            _readyReleasingJobs.Add(spoolJob);
        }
    }
}
