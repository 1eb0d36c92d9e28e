/*
 * Server-spooling version of JobManager. After authorization, each job is sent over IPPS to the
 * print server through the sender proxy, and then the local copy is deleted. On start it restores
 * stored jobs, resumes unfinished ones and schedules leftover Ready jobs for deletion. Before
 * sending, jobs whose queue has no IPPS URL are rejected with a notice to the user.
 */
using DesktopClient.Ipc.Server.Services;
using DesktopClient.Service.Jobs.FallbackPrinting;
using DesktopClient.Service.Jobs.Storage;
using DesktopClient.Service.JobProcessor.JobSender;
using DesktopClient.Service.Notifications;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Services;
using DesktopClient.Shared.Services.JobAuthenticationService;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Threading;
using System.Threading.Tasks;

namespace DesktopClient.Service.Jobs.SpoolingJobs;

internal class ServerSpoolManager: JobManager {
    private readonly ISenderProxy _jobSenderProxy;
    private readonly IConnectionInfoProvider _connectionInfoProvider;
    private readonly ISenderParamsFactory _senderParamsFactory;
    private readonly AppOptions _appOptions;

    public ServerSpoolManager(ILogger<ServerSpoolManager> logger,
                              IOptionsMonitor<SpoolingJobsOptions> spoolingJobsOptions,
                              IOptions<AppOptions> appOptions,
                              JobStorage jobStorage,
                              FallbackManager fallbackManager,
                              ISenderProxy jobSenderProxy,
                              NotificationProxy notificationProxy,
                              IPrintServerConnectionInfoProvider connectionInfoProvider,
                              ISenderParamsFactory senderParamsFactory,
                              ICallerProxy<IJobAuthenticateService> jobAuthenticateService,
                              ILocalPublisher localPublisher,
                              IHostnameProvider hostnameProvider, 
                              IUsernameFormatter usernameFormatter = null) : 
        base(logger,
             jobStorage,
             fallbackManager,
             notificationProxy,
             usernameFormatter,
             spoolingJobsOptions, jobAuthenticateService, localPublisher, hostnameProvider) {
        _jobSenderProxy = jobSenderProxy;
        _connectionInfoProvider = connectionInfoProvider;
        _senderParamsFactory = senderParamsFactory;
        _appOptions = appOptions.Value;
    }

    /// <summary>
    /// Reads all stored jobs once at start. Jobs in states not matched below, such as
    /// FallbackPrinting or DeletePending, stay in storage and are not queued.
    /// </summary>
    protected override void LoadJobs() {
        _logger.LogInformation("Restoring jobs...");
        var restoreJobs = _jobStorage.GetSpoolJobs();
        foreach (var job in restoreJobs) {
            switch (job.State) {
                // Unknown is restored as Pending; Pending and
                // ReadyToSendToPrintServer pick up where they stopped.
                case JobState.Unknown:
                    // The change to Pending is made in memory only. ProcessJob saves the state
                    // once the job moves on from Pending.
                    job.State = JobState.Pending;
                    EnqueueServerJob(job);
                    break;
                case JobState.Pending:
                case JobState.ReadyToSendToPrintServer:
                    EnqueueServerJob(job);
                    break;
                case JobState.Ready:
                    _logger.LogWarning("Client spooling job is going to be deleted. Client spooling spooling disabled. " +
                                       "| Uuid={Uuid}", job.Uuid);
                    job.State = JobState.DeletePending;
                    // in server spooling mode the jobs in Ready state shouldn't exist, except if we've
                    // changed the printing mode back to server spooling, we need to delete these orphaned jobs
                    _jobStorage.UpdateJobMetadata(job);
                    EnqueueServerJob(job);
                    break;
            }
        }
    }

    /// <summary>
    /// Returns synchronously through Task.FromResult. Any exception while building the parameters
    /// or from SendJob yields Failed, which the base class turns into fallback printing or a retry
    /// prompt.
    /// </summary>
    protected override Task<CreateJobOnServerResult> TryCreateJobOnServerAsync(SpoolJob job, CancellationToken ct) {
        var connectionInfo = _connectionInfoProvider.ConnectionInfo;
        _logger.LogInformation("Sending job to the server. " +
                               "| Uuid={Uuid} " +
                               "| Sender={Sender} " +
                               "| User={Username}", job.Uuid, job.Sender, job.UserName);
        try {
            // Only the port comes from the queue's IPPS URL; the host address comes from the
            // connection-info provider. Uri.Port gives the scheme's default port when the URL has
            // none, for example 443 for https.
            var ippsUrl = new UriBuilder(job.Queue.IppServerUrl).Uri;
            var senderParams = _senderParamsFactory.Ipps(job.File,
                               address: connectionInfo.Address,
                               port: ippsUrl.Port,
                               ippsUrl.ToString(),
                               false,
                               username: job.UserName,
                               jobName: job.Name,
                               clientVersion: _appOptions.Version.ToString(3),
                               releaseOptions: job.ReleaseOptions,
                               null,
                               adminCredentials: null);
            // An empty token is passed on as null, not as an empty string.
            senderParams.AdditionalParams.UserAccessToken = 
                string.IsNullOrEmpty(job.UserAccessToken) ? null : job.UserAccessToken;

            _jobSenderProxy.SendJob(senderParams);
            _logger.LogInformation("Job created on the server. " +
                                   "| Uuid={Uuid} " +
                                   "| Sender={Sender} " +
                                   "| User={Username}"
                                   , job.Uuid, job.Sender, job.UserName);
            // Success moves the job straight to DeletePending, so the next ProcessJob pass removes
            // the local job.
            job.State = JobState.DeletePending;
            return Task.FromResult(CreateJobOnServerResult.Success);
        } catch (Exception ex) {
            _logger.LogWarning(
                "Creating job on print server failed. " +
                "| Uuid={Uuid} " +
                "| Sender={Sender} " +
                "| User={Username} " +
                "| Error={Message}"
                , job.Uuid, job.Sender, job.UserName, ex.Message);

            return Task.FromResult(CreateJobOnServerResult.Failed);
        }
    }

    protected override async Task<bool> PreProcessJobAsync(SpoolJob job) {
        // A queue without an IppServerUrl cannot take the job over IPPS. The user is notified, and
        // returning false makes the base class mark the job DeletePending.
        if (job.Queue.IppServerUrl == null) {
            await _notificationProxy.SendNotificationAsyncWithoutThrow(job.Sender,
                "Notification.JobCantBePrinted.Title",
                "Notification.JobCantBePrinted.IppsDisabledOnServer",
                job.Name, job.Queue.Name);
            _logger.LogInformation("Jobs discarded, the ipps server is not enabled on the server side. | " +
                                   "Queue={Queue} | Uuids={Uuid}",
                job.Queue.Name, job.Uuid);
            return false;
        }

        return true;
    }
}
