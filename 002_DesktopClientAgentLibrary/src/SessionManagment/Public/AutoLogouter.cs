/*
 * Logs the current user out automatically, for one of three reasons: the interaction timer
 * elapses, every tracked job is reported processed, or an interactive session ends.
 * InitializeAsync must run first. It seeds the pending-job list from the server, starts the timer
 * and subscribes to interaction and job-list events. Spool jobs raised locally are added to the
 * same list through OnSpoolJobReceived. Job-list changes remove entries from that list, and an
 * empty list triggers logout. Every logout path goes through PerformUserLogoutAsync, which stops
 * the timer before delegating to the session manager.
 */
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.Models.Messages.Topics.JobListChanged;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.SessionManagment.Repository;

namespace DesktopClient.Agent.Library.SessionManagment.Public
{
    /// <summary>
    ///  Logs out the interaction user after a certain amount of time.
    /// </summary>
    /// <remarks>
    ///  If any of these three conditions are met, the user will be automatically logged out:
    ///  - No user interaction is detected for a specified time.
    ///  - The watcher detects that all jobs have been processed.
    ///  - The interaction app finishes.
    /// </remarks>
    public sealed class AutoLogouter : IDisposable
    {
        private readonly ILogger _logger;

        private readonly UserSessionManager _userSessionManager;
        /// <summary>
        /// Fires every InteractionTimeout. AutoReset is left at its default, so the timer keeps
        /// firing until PerformUserLogoutAsync stops it.
        /// </summary>
        private readonly Timer _timeoutTimer;
        private readonly ICallerProxy<IJobService> _jobServiceProxy;
        private readonly IDisposable _spoolJobReceived;
        private readonly IUserInteractionMonitor _userInteractionMonitor;

        private readonly JobListChangedNotificationWatcher _jobListChangedNotificationWatcher;
        private readonly IUserQueuesRepository _userQueueRepository;

        /// <summary>
        /// Jobs still expected to finish, guarded by locking on the list itself because spool
        /// events and job-list events can arrive on different threads.
        /// </summary>
        private readonly List<SpoolJob> _pendingJobs = new List<SpoolJob>();
        /// <summary>
        /// Every job id ever counted as processed, so that a repeated state change for the same job
        /// never removes a second pending entry.
        /// </summary>
        private readonly HashSet<int> _processedJobIds = new HashSet<int>();
        private bool _resetTimerOnFirstJob = true; // First job reset the timer, it omits the fetch of jobs at the start of the user session

        public AutoLogouter(
            ILogger<AutoLogouter> logger,
            IOptions<PublicClientOptions> options,
            UserSessionManager userSessionManager,
            JobListChangedNotificationWatcher jobListChangedNotificationWatcher,
            IUserQueuesRepository userQueueRepository,
            ICallerProxy<IJobService> jobServiceProxy,
            ILocalSubscriberProxy localSubscriber,
            IUserInteractionMonitor userInteractionMonitor)
        {
            _logger = logger;

            _userSessionManager = userSessionManager;

            _timeoutTimer = new Timer(options.Value.InteractionTimeout);
            _timeoutTimer.Elapsed += OnTimeOutElapsed;

            _jobListChangedNotificationWatcher = jobListChangedNotificationWatcher;
            _userQueueRepository = userQueueRepository;
            _jobServiceProxy = jobServiceProxy;

            // The subscription is kept so it can be dropped once an interactive session starts, or
            // on Dispose.
            _spoolJobReceived = localSubscriber.Subscribe<SpoolJobReceived>(OnSpoolJobReceived);
            _userInteractionMonitor = userInteractionMonitor;
        }

        private async void OnSpoolJobReceived(SpoolJobReceived spoolJobReceivedEvent)
        {
            // Only the first spool job after an empty start restarts the timeout, giving the user
            // a full interval from that job. Later jobs do not extend it.
            if (_resetTimerOnFirstJob)
            {
                _timeoutTimer.Stop();
                _timeoutTimer.Start();
                _resetTimerOnFirstJob = false;
            }

            await AddJobsToList(new[] {spoolJobReceivedEvent.SpoolJob}).ConfigureAwait(false);
        }

        public async Task InitializeAsync()
        {
            // Jobs that already exist at session start count as the first jobs, so a later spool
            // event will not restart the timer.
            var jobList = await _jobServiceProxy
                .CallAsync(s => s.GetMyJobs()).ConfigureAwait(false);

            if (jobList.Any())
            {
                _resetTimerOnFirstJob = false;
            }

            await AddJobsToList(jobList).ConfigureAwait(false);

            // The timer and event handlers start only after the initial list is filled, so a
            // job-list change cannot empty an unseeded list and log out early.
            _timeoutTimer.Start();

            _userInteractionMonitor.UserInteractionChanged += OnInteractionChanged;
            _jobListChangedNotificationWatcher.JobListChanged += OnJobListChanged;
        }

        private async Task AddJobsToList(IEnumerable<SpoolJob> jobs)
        {
            // Only jobs on queues the user can see are tracked. Queues are matched by name, and
            // jobs are matched against already pending entries by Uuid so the same job is not
            // added twice.
            var idToQueueDictionary = await _userQueueRepository.GetQueuesAsync();

            var queues = idToQueueDictionary
                .Select(id2Queue => id2Queue.Value)
                .Select(queue => queue.Name)
                .ToHashSet();

            lock (_pendingJobs)
            {
                _pendingJobs.AddRange(jobs
                    .Where(spoolJob => queues.Contains(spoolJob.Queue.Name))
                    .Where(spoolJob =>
                        _pendingJobs.Exists(pendingJob =>
                            pendingJob.Uuid ==
                            spoolJob.Uuid) ==
                        false));
            }
        }

        private async void OnJobListChanged(object sender, JobListChanged jobListChanged)
        {
            var queues = await _userQueueRepository.GetQueuesAsync().ConfigureAwait(false);

            var processedJobIds = new List<int>();
            // Jobs on the local queue never count as processed.
            var jobsStateChange = jobListChanged.JobsStateChange.Where(j => j.Job.QueueId != WellKnownBuiltInObjects.LocalQueue);
            foreach (var jobState in jobsStateChange)
            {
                // A job counts as processed when it is canceled, or when it reaches Ready on an
                // interactive queue, or reaches Ready or Paused on a no-interaction queue. For
                // example, a Paused job on an interactive queue is not counted.
                var jobCanceled = jobState.NewState.IsCanceled();

                // Changes on queues unknown to the user's repository are ignored entirely.
                if (!queues.TryGetValue(jobState.Job.QueueId, out var queue))
                {
                    continue;
                }

                var jobCompletedNoInteraction = queue.Client.Interaction.NoInteraction &&
                                       (jobState.NewState.IsReady() ||
                                        jobState.NewState.IsPaused());

                var jobCompletedInteraction = !queue.Client.Interaction.NoInteraction &&
                                     jobState.NewState.IsReady();

                if (jobCompletedNoInteraction || jobCompletedInteraction || jobCanceled)
                {
                    processedJobIds.Add(jobState.JobId);
                }
            }

            bool noJobsRemaining;

            lock (_pendingJobs)
            {
                // Removal goes by count from the front, not by job identity: three processed
                // jobs drop the first three pending jobs, whatever they are. A job counts once,
                // however many of its changes report it processed.
                var jobsProcessed = processedJobIds.Count(_processedJobIds.Add);
                _pendingJobs.RemoveRange(0, Math.Min(jobsProcessed, _pendingJobs.Count));
                // noJobsRemaining is true when nothing is left, and that is what triggers logout.
                noJobsRemaining = _pendingJobs.Count == 0;
            }

            // Any job-list event that finds the list empty logs out, even if the event itself
            // marked nothing as processed.
            if (noJobsRemaining)
            {
                LogLogoutInformation("All jobs processed.");
                await PerformUserLogoutAsync().ConfigureAwait(false);
            }
        }

        private async void OnInteractionChanged(object sender, UserInteractionActiveChangedEventArgs e)
        {
            // While the user is interacting, job completion and new spool jobs no longer matter,
            // so both sources are dropped. The timeout timer is not stopped here and can still log
            // out.
            if (e.Active)
            {
                _logger.LogDebug("Interactive session started. User will be automatically logged out after finishing the interaction.");
                _jobListChangedNotificationWatcher.JobListChanged -= OnJobListChanged;
                _spoolJobReceived?.Dispose(); // This is a local pub/sub not related to the server
            }

            // The end of an interaction always logs out, whatever jobs remain.
            if(!e.Active)
            {
                LogLogoutInformation("Interaction finished.");
                await PerformUserLogoutAsync().ConfigureAwait(false);
            }
        }

        private void LogLogoutInformation(string logoutReason)
        {
            _logger.LogDebug("{LogoutReason} The user is going to be logged out.", logoutReason);
        }

        private async void OnTimeOutElapsed(object sender, ElapsedEventArgs e)
        {
            _logger.LogInformation("UserSession timeouted. The user is going to be logged out.");
            await PerformUserLogoutAsync().ConfigureAwait(false);
        }

        private Task PerformUserLogoutAsync()
        {
            // Stopping first prevents the repeating timer from requesting a second logout while
            // this one is in progress.
            _timeoutTimer.Stop();
            return _userSessionManager.LogoutAsync();
        }

        /// <summary>
        /// Detaches both event handlers and releases the timer and the spool subscription. Handlers
        /// already running may still complete.
        /// </summary>
        public void Dispose()
        {
            _jobListChangedNotificationWatcher.JobListChanged -= OnJobListChanged;
            _userInteractionMonitor.UserInteractionChanged -= OnInteractionChanged;
            _timeoutTimer?.Dispose();
            _spoolJobReceived?.Dispose();
        }
    }
}
