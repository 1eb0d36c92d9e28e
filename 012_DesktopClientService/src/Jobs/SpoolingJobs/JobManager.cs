/*
 * Receives spooled print jobs, saves them through JobStorage and passes them to a keyed
 * TaskQueuedExecutor that runs ProcessJob for each one. ProcessJob is a state machine. Pending
 * jobs are authorized for a user. ReadyToSendToPrintServer jobs are pre-checked and sent through
 * the subclass. A failed send leads to fallback printing or a retry prompt, and DeletePending jobs
 * are removed from storage. Each state change is written back to storage, and a subclass's
 * LoadJobs reads those states on restart.
 */
using DesktopClient.Ipc.Server.Services;
using DesktopClient.Service.Jobs.FallbackPrinting;
using DesktopClient.Service.Jobs.Storage;
using DesktopClient.Service.JobProcessor;
using DesktopClient.Service.Notifications;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Services;
using DesktopClient.Shared.Services.JobAuthenticationService;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Threading;
using Sellerex.Async;

namespace DesktopClient.Service.Jobs.SpoolingJobs;
#nullable enable

/// <summary>
/// Manages jobs that are to be spooled or is able to send jobs to the
/// backend for processing.
///
/// NOTE: This is a base class with common functionality for both server and client spooling mode.
/// </summary>
internal abstract class JobManager : IJobReceiver, IJobService, IStartableService {

    /// <summary>
    /// Queue of jobs to process one at a time.
    /// </summary>
    private readonly TaskQueuedExecutor<SpoolJob> _jobs2BeProcessed;
    protected readonly NotificationProxy           _notificationProxy;
    protected readonly ILogger                     _logger;
    protected readonly JobStorage                  _jobStorage;
    protected readonly IUsernameFormatter          _usernameFormatter;
    protected          IOptionsMonitor<SpoolingJobsOptions> _options;
    private readonly   FallbackManager              _fallbackManager;
    private readonly ICallerProxy<IJobAuthenticateService> _jobAuthenticateService;
    private readonly ILocalPublisher _ipcEvents;

    protected JobManager(ILogger logger,
                         JobStorage jobStorage,
                         FallbackManager fallbackManager,
                         NotificationProxy notificationProxy,
                         IUsernameFormatter usernameFormatter,
                         IOptionsMonitor<SpoolingJobsOptions> options,
                         ICallerProxy<IJobAuthenticateService> jobAuthenticateService, 
                         ILocalPublisher ipcEvents, 
                         IHostnameProvider hostnameProvider) {
        _logger = logger;
        _jobStorage = jobStorage;
        _fallbackManager = fallbackManager;
        _usernameFormatter = usernameFormatter;
        _options = options;
        _notificationProxy = notificationProxy;
        _jobAuthenticateService = jobAuthenticateService;
        // The executor is keyed. Jobs are enqueued with their sender as the key, and
        // GetItemsForKey on that key finds one sender's pending jobs for discarding and listing.
        _jobs2BeProcessed = new TaskQueuedExecutor<SpoolJob>(_logger, ProcessJob);
        _ipcEvents = ipcEvents;
        HostnameProvider = hostnameProvider;
    }
    
    protected IHostnameProvider HostnameProvider {
        get;
    }

    protected abstract void LoadJobs();
    protected readonly CancellationTokenSource _cancellationTokenSource = new();
    
    
    
    public virtual async Task StartAsync(CancellationToken ct) {
        // The executor is started first, so the jobs that LoadJobs enqueues from storage have a
        // running consumer.
        await _jobs2BeProcessed.StartAsync();
        LoadJobs();
    }

    public virtual async Task StopAsync(CancellationToken ct) {
        // Cancellation is signalled on the manager's own token source before the executor is
        // stopped.
        await _cancellationTokenSource.CancelAsync();
        await _jobs2BeProcessed.StopAsync();
    }

    /// <summary>
    /// Processes the spoolJob sent to a queue. It's stored on disk, and enqueued to be processed one at a time.
    ///
    /// The SpoolJob model is serialized and stored to disk, and the spooled file is moved from
    /// the temporary file to a permanent storage.
    /// </summary>
    public ReceiveJobResponse ReceiveJob(
        ReceiveJobParams createJobParams) {
        // The job starts in state Unknown with a queue that has only a name. The full queue object
        // is filled in later, when authorization succeeds.
        var job = new SpoolJob {
            Name = createJobParams.Name,
            Computer = HostnameProvider.Hostname(),
            Queue = new Queue(){Name = createJobParams.Queue},
            Sender = createJobParams.Username,
            Size = createJobParams.Size,
            State = JobState.Unknown,
            JobType = JobType.Client,
            ReleaseOptions = createJobParams.ReleaseOptions
        };
        
        // The state is set to Pending before CreateJob, so the stored metadata starts the state
        // machine at authorization, both now and when the job is restored after a restart.
        job.State = JobState.Pending;
        _jobStorage.CreateJob(job, createJobParams.JobFile);
        // Listeners hear about the job before it is queued. Enqueueing by sender puts it behind
        // earlier jobs, and ProcessJob handles them one at a time.
        _ipcEvents.Publish(job.Sender, new SpoolJobReceived(){SpoolJob = job});
        _jobs2BeProcessed.Enqueue(job.Sender, job);

        // The id comes from a post-incremented counter, so the first call returns 0 and the next
        // returns 1. It has no link to the job's Uuid.
        return new ReceiveJobResponse(NextJobId);
    }

    /// <summary>
    /// Subclasses use this to queue restored jobs, and DeleteJob uses it to retry a delete that
    /// failed.
    /// </summary>
    protected void EnqueueServerJob(SpoolJob job) =>
        _jobs2BeProcessed.Enqueue(job.Sender, job);
    
    private long _jobId;
    private long NextJobId => _jobId++;

    /// <summary>
    /// Handles the jobs received from the Printer Monitor. With local spooling,
    /// the job is stored on disk and the job is processed one at a time. The jobs are
    /// bound to user sessions and will be sent to the server with the job creator's identity.
    /// </summary>
    private async Task ProcessJob(SpoolJob job, CancellationToken ct) {
        // Each pass runs the handler for the current state. When a handler leaves the state
        // unchanged, as when the user accepts a retry prompt, the same step runs again on the next
        // pass. The loop returns after DeletePending or Ready, throws on any other unlisted state,
        // and stops when cancellation is requested.
        while (!ct.IsCancellationRequested) {
            var oldState = job.State;
            switch (job.State) {
                case JobState.Pending:
                    await AuthenticateJobState(job).ConfigureAwait(false);
                    break;
                case JobState.ReadyToSendToPrintServer:
                    await SendJobToServerAsync(job, ct).ConfigureAwait(false);
                    break;
                case JobState.FallbackPrinting:
                    // After fallback processing returns, the job goes to DeletePending whatever
                    // the outcome, so it is removed on the next pass.
                    await _fallbackManager.ProcessAsync(job, ct).ConfigureAwait(false);
                    job.State = JobState.DeletePending;
                    break;
                case JobState.DeletePending:
                    await DeleteJob(job, ct).ConfigureAwait(false);
                    return;
                // Ready jobs leave the loop without being deleted, so they stay in storage.
                case JobState.Ready:
                    return;
                default:
                    throw new InvalidOperationException(
                        $"Invalid job state for processing | State={job.State}");
            }

            // Only changes are saved. A job restored after a restart resumes from its last saved
            // state.
            if (oldState != job.State) {
                _jobStorage.UpdateJobMetadata(job);
            }
        }
    }

    private async Task DeleteJob(SpoolJob job, CancellationToken ct) {
        // When storage reports that the delete failed, the job is still DeletePending and is
        // queued again, so the deletion is retried later.
        if (await _jobStorage.DeleteJob(job, true, ct)) {
            _logger.LogInformation("Job removed from local storage. " +
                                          "| Uuid={Uuid} " +
                                          "| Sender={Sender} " +
                                          "| User={Username}"
                , job.Uuid, job.Sender, job.UserName);
        } else {
            EnqueueServerJob(job);
        }
    }


    /// <summary>
    /// Asks the sender's session, through the caller proxy, to authorize the job, then maps the
    /// result onto the job's state. Any exception from the call marks the job DeletePending.
    /// </summary>
    private async Task AuthenticateJobState(SpoolJob job) {
        try {
            _logger.LogDebug("Assigning a user to the job... " +
                                   " | Uuid={Uuid} " +
                                   "| Sender={Sender}", job.Uuid, job.Sender);

            var result = await _jobAuthenticateService
                              .CallAsync<AuthorizationResult>(job.Sender,
                                   x => x.AuthorizeJob(job))
                              .ConfigureAwait(false);
            switch (result.Result) {
                case Result.Ok: {
                    job.UserName = result.Username;
                    job.State = JobState.ReadyToSendToPrintServer;
                    // The queue returned by authorization replaces the name-only queue built in
                    // ReceiveJob. TryCreateJobOnServerAsync later reads its IppServerUrl.
                    job.Queue = result.Queue;
                    job.UserAccessToken = result.UserAccessToken;
                    _logger.LogInformation("A user assigned to the job. | Uuid={Uuid} | User={Username}",
                        job.Uuid, result.Username);
                    break;
                }
                case Result.ServerOffline:
                    // The user name is stored before the offline handling, which either switches
                    // to fallback printing or asks the user whether to retry.
                    job.UserName = result.Username;
                    await ProcessOnServerOfflineResponse(job).ConfigureAwait(false);
                    break;
                case Result.UserRefusedJobs:
                    _logger.LogInformation(
                        "Jobs discarded, the user refuse to authenticate the jobs. " +
                        "| Sender={Sender} | Uuids={Uuid}", 
                        job.Sender, 
                        DiscardPendingJob(job).Select(x => x.Uuid)
                    );
                    break;
                case Result.AccessDenied:
                    // The user is notified before all of the sender's queued jobs are discarded,
                    // and the offline-queue case below works the same way.
                    await _notificationProxy.SendNotificationAsyncWithoutThrow(job.Sender,
                        "Notification.JobCantBePrinted.Title",
                        "Notification.JobCantBePrinted.UnknownQueueOrNoRights",
                        job.Name, job.Queue.Name);
                    _logger.LogInformation(
                        "Jobs discarded, the queue is unknown. | Queue={Queue} | Uuids={Uuid}",
                        job.Queue.Name, DiscardPendingJob(job).Select(x => x.Uuid));
                    break;
                case Result.OfflineQueue:
                    await _notificationProxy.SendNotificationAsyncWithoutThrow(job.Sender,
                        "Notification.JobCantBePrinted.Title",
                        "Notification.JobCantBePrinted.QueueOffline",
                        job.Name, job.Queue.Name);
                    _logger.LogInformation(
                        "Jobs discarded, the queue is offline. | Queue={Queue} | Uuids={Uuid}",
                        job.Queue.Name,  DiscardPendingJob(job).Select(x => x.Uuid));
                    break;
                default:
                    // An unlisted result leaves the job Pending, so ProcessJob calls this method
                    // again on its next pass.
                    return;
            }
        } catch (Exception ex) {
            _logger.LogError("Assigning a user to the job failed. Job discarded. " +
                             "| Uuid={Uuid} " +
                             "| Sender={Sender} " +
                             "| Error={Message}", 
                job.Uuid, job.Sender, ex.Message);
            job.State = JobState.DeletePending;
        }
    }

    /// <summary>
    /// Marks every item the executor holds under this job's sender key as DeletePending and returns
    /// them for logging. ProcessJob deletes each one when it reaches it.
    /// </summary>
    private IEnumerable<SpoolJob> DiscardPendingJob(SpoolJob job) {
        var jobsToDiscard = _jobs2BeProcessed.GetItemsForKey(job.Sender);
        foreach (var jobToDiscard in jobsToDiscard) {
            jobToDiscard.State = JobState.DeletePending;
        }

        return jobsToDiscard;
    }

    /// <summary>
    /// With fallback printing enabled, the job switches to FallbackPrinting. Otherwise the user is
    /// asked whether to retry. Declining deletes the job, and accepting leaves the state as it is,
    /// so ProcessJob repeats the current step.
    /// </summary>
    private async Task ProcessOnServerOfflineResponse(SpoolJob job) {
        if (_fallbackManager.Enabled) {
            job.State = JobState.FallbackPrinting;
        } else {
            await SendRetryNotification(job, "Notification.ServerNotAvailable.Title",
                "Notification.RetrySendJobToServer.Detail").ConfigureAwait(false);
        }
    }

    private async Task SendJobToServerAsync(SpoolJob job, CancellationToken ct) {
        // A failed pre-check ends the job. On success the subclass sets the next state itself, and
        // only a Failed result goes through the offline handling.
        if (!await PreProcessJobAsync(job).ConfigureAwait(false)) {
            job.State = JobState.DeletePending;
            return;
        }

        if (await TryCreateJobOnServerAsync(job, ct).ConfigureAwait(false) == CreateJobOnServerResult.Failed) {
            await ProcessOnServerOfflineResponse(job).ConfigureAwait(false);
        }
    }

    protected abstract Task<CreateJobOnServerResult> TryCreateJobOnServerAsync(SpoolJob job, CancellationToken ct);
    protected abstract Task<bool> PreProcessJobAsync(SpoolJob job);

    private async Task SendRetryNotification(SpoolJob job, string titleKey, string bodyKey) {
        // A false result is taken as the user cancelling, and only then is the job marked for
        // deletion.
        if (!await _notificationProxy.SendInteractiveNotificationAsync(job.Sender,
                titleKey, bodyKey, "Button.Yes.Text", "Button.Cancel.Text", job.Name).ConfigureAwait(false)) {
            _logger.LogInformation("User canceled the job. Job will be deleted. " +
                                   "| Uuid={Uuid} " +
                                   "| Sender={Sender}", job.Uuid, job.Sender);
            job.State = JobState.DeletePending;
        }
    }

    /// <summary>
    /// Lists the user's jobs. This is used by the MFD scenario.
    /// </summary>
    public IEnumerable<SpoolJob> GetMyJobs() 
        => _jobs2BeProcessed.GetItemsForKey(Ipc.Server.Context.Current.UserName);
}
