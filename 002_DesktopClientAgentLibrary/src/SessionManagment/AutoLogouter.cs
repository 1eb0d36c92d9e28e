using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Services.Authentication;
using DesktopClient.Agent.Library.SessionManagment.Repository;
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.Models.Messages.Topics.JobListChanged;
using DesktopClient.Shared.Models.Messages.Topics.JobStateChanged;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace DesktopClient.Agent.Library.SessionManagment
{
	/// <summary>
	/// Represents an object closing the session when no more interactions are pending.
	/// The object keeps track of the pending spool jobs of the user queues and listens to the job state changes
	/// sent by the server. Once all the pending jobs have been processed, the session will be terminated.
	/// If a user interaction starts, job changes are no longer tracked and the session will be terminated
	/// once the interaction has finished.
	/// If none of this happens within <see cref="PublicClientOptions.InteractionTimeout" />, the session will be terminated.
	/// </summary>
	public sealed class AutoLogouter : IDisposable
    {
        /// <summary>
        /// Logger instance used by this service.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Service responsible for user authentication and logout operations.
        /// </summary>
        private readonly AuthenticationService _authenticationService;

        /// <summary>
        /// Timer used to track user session timeout and trigger logout when expired.
        /// </summary>
        private readonly Timer _timeoutTimer;

        /// <summary>
        /// Proxy used to call job-related operations on the job service.
        /// </summary>
        private readonly ICallerProxy<IJobService> _jobServiceProxy;

        /// <summary>
        /// Monitor notifying when user interaction starts or finishes.
        /// </summary>
        private readonly IUserInteractionMonitor _userInteractionMonitor;

        /// <summary>
        /// Watcher that listens for job list change notifications from the server.
        /// </summary>
        private readonly JobListChangedNotificationWatcher _jobListChangedNotificationWatcher;

        /// <summary>
        /// Repository containing available user queues configuration.
        /// </summary>
        private readonly IUserQueuesRepository _userQueueRepository;

        /// <summary>
        /// Subscription for received spool job events.
        /// </summary>
        private readonly IDisposable _spoolJobReceived;

        /// <summary>
        /// Collection of pending spool jobs waiting to be processed.
        /// Used to determine when it's safe to logout (all jobs completed).
        /// </summary>
        private readonly List<SpoolJob> _pendingJobs = [];

        /// <summary>
        /// Server ids of the jobs already counted as processed, so that each job counts once.
        /// </summary>
        private readonly HashSet<int> _processedJobIds = [];

        /// <summary>
        /// Flag indicating whether the session timeout timer should restart on first new job arrival.
        /// It is cleared when there are pending jobs at initialization.
        /// </summary>
        private bool _resetTimerOnFirstJob = true;

        /// <summary>
        /// Creates a new instance of <see cref="AutoLogouter" />.
        /// </summary>
        /// <param name="logger">Injected instance of <see cref="ILogger{AutoLogouter}" />.</param>
        /// <param name="options">Injected instance of <see cref="IOptions{PublicClientOptions}" />.</param>
        /// <param name="authenticationService">Injected instance of <see cref="AuthenticationService" />.</param>
        /// <param name="jobListChangedNotificationWatcher">Injected instance of <see cref="JobListChangedNotificationWatcher"/>.</param>
        /// <param name="userQueueRepository">Injected instance of <see cref="IUserQueuesRepository"/></param>
        /// <param name="jobServiceProxy">Injected instance of <see cref="ICallerProxy{IJobService}" /> with the methods to interact with the jobs.</param>
        /// <param name="localSubscriber">Injected instance of <see cref="ILocalSubscriberProxy" />.</param>
        /// <param name="userInteractionMonitor">Injected instance of <see cref="IUserInteractionMonitor" />.</param>
        public AutoLogouter(
			ILogger<AutoLogouter> logger,
			IOptions<PublicClientOptions> options,
			AuthenticationService authenticationService,
			JobListChangedNotificationWatcher jobListChangedNotificationWatcher,
			IUserQueuesRepository userQueueRepository,
			ICallerProxy<IJobService> jobServiceProxy,
			ILocalSubscriberProxy localSubscriber,
			IUserInteractionMonitor userInteractionMonitor)
        {
            _logger = logger;
            _authenticationService = authenticationService;
            // The interval comes from InteractionTimeout in milliseconds; System.Timers.Timer
            // repeats by default, so after the first expiry it keeps firing each interval until it
            // is stopped or disposed.
            _timeoutTimer = new Timer(options.Value.InteractionTimeout);
            _timeoutTimer.Elapsed += OnTimeOutElapsed;
            _jobListChangedNotificationWatcher = jobListChangedNotificationWatcher;
            _userQueueRepository = userQueueRepository;
            _jobServiceProxy = jobServiceProxy;

            // Subscribing here, before InitializeAsync runs, means jobs spooled between
            // construction and initialization are still tracked.
            _spoolJobReceived = localSubscriber.Subscribe<SpoolJobReceived>(OnSpoolJobReceived);

            _userInteractionMonitor = userInteractionMonitor;
        }

        private async void OnSpoolJobReceived(SpoolJobReceived spoolJobReceivedEvent)
        {
            // Only the first spooled job restarts the countdown, so a user who prints right after
            // logging in gets the full timeout from that moment; later jobs do not extend it.
            if (_resetTimerOnFirstJob)

            {
                // Stop followed by Start resets the elapsed time to zero; calling Start alone on a
                // running timer does not restart the interval.
                _timeoutTimer.Stop();
                _timeoutTimer.Start();
                _resetTimerOnFirstJob = false;
            }

            // async void handler: an exception thrown by AddJobsToList is not observed by any
            // caller.
            await AddJobsToList([spoolJobReceivedEvent.SpoolJob]).ConfigureAwait(false);
        }

        /// <summary>
        /// Initializes all the subscribers for this object to work.
        /// </summary>
        /// <returns>A <see cref="Task"/> that represents the asynchronous operation.</returns>
        public async Task InitializeAsync()
        {
	        // Jobs that already exist when the session opens are counted as pending, just like
	        // jobs that arrive later.
	        var pendingJobs = await _jobServiceProxy.CallAsync(x => x.GetMyJobs()).ConfigureAwait(false);

	        // There are initial pending jobs. We have to delay the time of closing the session
	        if (pendingJobs.Any())
	        {
		        // With jobs already pending, the timeout runs from initialization and is not
		        // restarted by the first spooled job.
		        _resetTimerOnFirstJob = false;
	        }

	        await AddJobsToList(pendingJobs).ConfigureAwait(false);
	        // The timer starts only after the initial jobs are recorded, so the timeout window
	        // begins once that list is complete.
	        _timeoutTimer.Start();

	        // These handlers are attached last, so a change notice cannot arrive while the initial
	        // job list is still being built.
	        _userInteractionMonitor.UserInteractionChanged += OnInteractionChanged;
	        _jobListChangedNotificationWatcher.JobListChanged += OnJobListChanged;
        }

        /// <summary>
        /// Keeps only jobs on the user's queues, matched by queue name, and skips any job whose
        /// Uuid is already pending. Both rules are checked under the lock against the list as it
        /// was before this batch was added.
        /// </summary>
        private async Task AddJobsToList(IEnumerable<SpoolJob> jobs)
        {
            var idQueues = await _userQueueRepository.GetQueuesAsync();
            var queues = idQueues.Select(id2Queue => id2Queue.Value)
                            .Select(queue => queue.Name).ToHashSet();

            // Spooled jobs and job-list changes arrive on different threads, so every read or
            // write of the list goes through this lock.
            lock (_pendingJobs)
            {
                // Duplicates inside a single incoming batch are not filtered against each other,
                // because Exists only sees entries added before this call.
                _pendingJobs.AddRange(jobs.Where(spoolJob => queues.Contains(spoolJob.Queue.Name) &&
                                                            !_pendingJobs.Exists(pendingJob => pendingJob.Uuid == spoolJob.Uuid)));
            }
        }

        private async void OnJobListChanged(object? sender, JobListChanged jobListChanged)
        {
            var userQueues = await _userQueueRepository.GetQueuesAsync().ConfigureAwait(false);

            var removableJobIds = new List<int>();
            foreach (var jobStateChanged in jobListChanged.JobsStateChange)
            {
	            if (!userQueues.ContainsKey(jobStateChanged.Job.QueueId))
	            {
		            continue;
	            }

	            bool jobStoppedBecauseCanceled = jobStateChanged.NewState.IsCanceled();
				// On a no-interaction queue, a job counts as finished once it reaches Ready or
				// Paused. Jobs whose QueueId is not among the user's queues are skipped above.
				bool jobStoppedBecauseAutoFinished = userQueues[jobStateChanged.Job.QueueId].Client.Interaction.NoInteraction &&
                                                 (jobStateChanged.NewState.IsReady() || jobStateChanged.NewState.IsPaused());

                // On an interactive queue, only Ready counts as printed.
                bool jobStoppedBecausePrinted = !userQueues[jobStateChanged.Job.QueueId].Client.Interaction.NoInteraction &&
                                                jobStateChanged.NewState.IsReady();

                if (jobStoppedBecauseAutoFinished || jobStoppedBecausePrinted || jobStoppedBecauseCanceled)
                {
                    removableJobIds.Add(jobStateChanged.JobId);
                }
            }

            bool noActiveJobs;
            lock (_pendingJobs)
            {
                // Removal is by count from the front of the list, not by job identity; a job
                // counts once, however many changes report it finished. The Math.Min keeps it
                // within range; for example, 3 finished jobs against 2 pending jobs removes 2.
                var removableJobCount = removableJobIds.Count(_processedJobIds.Add);
                _pendingJobs.RemoveRange(0, Math.Min(removableJobCount, _pendingJobs.Count));
                // An empty list after removal ends the session, even if the change notice held no
                // relevant jobs and the list was already empty.
                noActiveJobs = _pendingJobs.Count == 0;
            }

            if (noActiveJobs)
            {
                LogLogoutInformation("All jobs processed.");
                await PerformUserLogoutAsync().ConfigureAwait(false);
            }
        }

        private async void OnInteractionChanged(object? sender, UserInteractionActiveChangedEventArgs e)
        {
            if (e.Active)
            {
                _logger.LogDebug("Interactive session started. User will be automatically logged out after finishing the interaction.");
                // While an interaction is active, job tracking stops, so the session ends only
                // when the interaction finishes or the timeout passes.
                _jobListChangedNotificationWatcher.JobListChanged -= OnJobListChanged;
                _spoolJobReceived?.Dispose();
            }

            //Interactions finished.
            if (!e.Active)
            {
                LogLogoutInformation("Interaction finished.");
                await PerformUserLogoutAsync().ConfigureAwait(false);
            }
        }

        private void LogLogoutInformation(string logoutReason)
        {
            _logger.LogDebug("{LogoutReason} The user is going to be logged out.", logoutReason);
        }

        /// <summary>
        /// Runs on a thread-pool thread. Because the timer repeats, this can fire again if logout
        /// does not stop the timer before the next interval.
        /// </summary>
        private async void OnTimeOutElapsed(object? sender,
                                                        ElapsedEventArgs e)
        {
            _logger.LogInformation("UserSession timeouted. The user is going to be logged out.");
            await PerformUserLogoutAsync().ConfigureAwait(false);
        }


        private Task PerformUserLogoutAsync()
        {
            // Stopping the timer first keeps the timeout from starting a second logout after
            // another trigger has already begun one.
            _timeoutTimer.Stop();
            return _authenticationService.LogoutAsync();
        }

        public void Dispose()
        {
            // Unsubscribing before the timer is disposed keeps event callbacks from reaching a
            // disposed timer.
            _jobListChangedNotificationWatcher.JobListChanged -= OnJobListChanged;
            _userInteractionMonitor.UserInteractionChanged -= OnInteractionChanged;
            _timeoutTimer?.Dispose();
            _spoolJobReceived?.Dispose();
        }
    }
}
