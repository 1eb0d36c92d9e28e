/*
 * Keeps a locked in-memory list of the user's pending print jobs, filled from the print server's
 * REST API and trimmed as jobs are deleted, printed or answered. Job-list notifications from the
 * watcher drive it: a job entering the held state starts a full refetch through a task handler,
 * while jobs leaving that state are dropped from the list locally. Refetched jobs are checked
 * against the user's queues, and jobs in queues the user can no longer see are deleted on the
 * server. Every change is published through JobsChanged, and Dispose unsubscribes from the
 * watcher.
 */
using DesktopClient.Shared.Models.Messages.Topics.JobListChanged;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models.Jobs;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sellerex.Async;
using Sellerex.Extensions;

namespace DesktopClient.Agent.Library.SessionManagment.Repository
{
    internal class UserJobsRepository : IDisposable, IUserJobsRepository
    {
        private readonly ILogger _logger;
        private readonly RestClientApiV3PrintServer _restApiClient;
        public event AsyncEventHandler? JobsRefreshing;
        public event EventHandler<IEnumerable<Job>>? JobsChanged;
        /// <summary>
        /// Guards every read, in-place change and whole replacement of _pendingJobs; callers
        /// outside the lock only ever receive copies.
        /// </summary>
        private readonly object _lock = new();
        private List<Job> _pendingJobs = new();
        private readonly TaskHandler _refreshJobListTaskHandler;
        private readonly IUserQueuesRepository _userQueueRepository;
        private readonly JobListChangedNotificationWatcher _jobListChangedNotificationWatcher;

        public UserJobsRepository(ILogger<UserJobsRepository> logger, RestClientApiV3PrintServer restClientApi, IUserQueuesRepository userQueueRepository, JobListChangedNotificationWatcher jobListChangedNotificationWatcher)
        {
            _logger = logger;
            _restApiClient = restClientApi;
            // OnJobListChanged starts RefreshJobList through Execute and discards the returned
            // task, so RefreshJobList must catch its own exceptions.
            _refreshJobListTaskHandler = new TaskHandler(RefreshJobList);
            _userQueueRepository = userQueueRepository;
            _jobListChangedNotificationWatcher = jobListChangedNotificationWatcher;

            // This subscription is removed again in Dispose(bool).
            _jobListChangedNotificationWatcher.JobListChanged += OnJobListChanged;
        }

        private void OnJobListChanged(object? sender, JobListChanged message)
        {
            var jobsEnteringHeld = message.JobsStateChange.Where(x => x.NewState == JobState.HELD);
            var jobsLeavingHeld = message.JobsStateChange.Where(x => x.OldState == JobState.HELD);

            // If one message has jobs both entering and leaving the held state, only the refresh
            // runs, because the refetch replaces the whole list.
            if (jobsEnteringHeld.Any())
                _ = _refreshJobListTaskHandler.Execute();
            else if (jobsLeavingHeld.Any())
            {
                // A hash set gives constant-time lookups for the RemoveAll below.
                var jobIds = jobsLeavingHeld.Select(x => x.JobId).ToHashSet();

                bool isUpdate = false;

                lock (_lock)
                {
                    isUpdate = _pendingJobs.RemoveAll(job => jobIds.Contains(job.Id)) > 0;
                }
                // The event is raised outside the lock; RaiseJobsChanged takes its own snapshot.
                if (isUpdate)
                    RaiseJobsChanged();
            }
        }

        /// <summary>
        /// Logs and swallows every exception, because no caller awaits this task.
        /// </summary>
        private async Task RefreshJobList()
        {
            _logger.LogDebug("Refreshing jobs...");

            try
            {
                await RefreshJobs().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Refreshing jobs failed | Error={Message}", ex.Message);
            }
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate it while other threads change the list.
        /// </summary>
        public IEnumerable<Job> GetJobs()
        {
            lock (_lock)
            {
                return _pendingJobs.ToList();
            }
        }

        public async Task RefreshJobs(CancellationToken ct = default)
        {
            // Waits for all JobsRefreshing handlers before fetching; with no subscribers, the
            // null-conditional falls back to a completed task.
            await (JobsRefreshing?.InvokeAsync(this, EventArgs.Empty) ?? Task.CompletedTask).ConfigureAwait(false);

            var jobsCollection = await _restApiClient.GetJobs(ct: ct).ConfigureAwait(false);
            lock (_lock)
            {
                // When both the server list and the local list are empty, this returns early,
                // which skips the queue lookup and raises no event.
                if (jobsCollection.Jobs.Count == 0 && _pendingJobs.Count == 0)
                    return;
            }

            // Filtering is awaited outside the lock, because a lock cannot span an await.
            var newPendingJobs = await FilterJobs(jobsCollection).ConfigureAwait(false);

            bool isChanged = false;
            lock (_lock)
            {
                // Compares in order using Job's equality, so the same jobs in a new order still
                // count as a change.
                isChanged = !_pendingJobs.SequenceEqual(newPendingJobs);
                _pendingJobs = newPendingJobs.ToList();
            }

            if (isChanged)
                JobsChanged?.Invoke(this, newPendingJobs);
        }

        private async Task<List<Job>> FilterJobs(JobsCollection jobsCollection)
        {
            var queues = await _userQueueRepository.GetQueuesAsync().ConfigureAwait(false);
            // The cached queues may be stale, so one unknown queue id forces a single reload; only
            // jobs still unmatched after that reload are deleted.
            if (jobsCollection.Jobs.Exists(job => !queues.ContainsKey(job.QueueId)))
            {
                queues = await _userQueueRepository.ForceUpdateAndGetQueuesAsync().ConfigureAwait(false);
                var deletedJobs = jobsCollection.Jobs.Where(job => !queues.ContainsKey(job.QueueId));

                if (deletedJobs.Any())
                {
                    _logger.LogWarning("Jobs removed due to invalid queues. User has lost right to the queues. | DeletedJobs={JobIds}", deletedJobs.Select(jobs => jobs.Id));
                    // Delete also removes these jobs from _pendingJobs and raises JobsChanged
                    // before the filtered list is assigned by the caller.
                    await Delete(deletedJobs).ConfigureAwait(false);
                }
            }

            // Keeps only jobs whose queue asks for a payment account, project or script, then
            // reverses the server order; for example, server order [A, B, C] becomes [C, B, A].
            return jobsCollection.Jobs.Where(job =>
            {
                return queues.ContainsKey(job.QueueId) && (queues[job.QueueId].Client.Interaction.PaymentAccount || queues[job.QueueId].Client.Interaction.Project || queues[job.QueueId].Client.Interaction.Script);
            }).Reverse().ToList();
        }

        public Task Delete(Job job)
        {
            return Delete([job]);
        }

        public async Task<int> Delete(IEnumerable<Job> jobs)
        {
            try
            {
                int removedJobs = 0;
                // Sends at most 200 ids per request; 450 jobs become calls of 200, 200 and 50. If
                // a later batch throws, the earlier batches stay removed locally, and the
                // exception is logged and rethrown without JobsChanged being raised.
                foreach (var batch in jobs.Chunk(200))
                {
                    var jobsIds = batch.Select(x => x.Id).ToArray();
                    if (jobsIds.Length == 0)
                        return 0;

                    _logger.LogInformation("Deleting jobs... | JobsIds={JobsIds}", batch.Select(job => job.Id));

                    await _restApiClient.DeleteJobs(jobsIds);
                    removedJobs += jobsIds.Count();
                    lock (_lock)
                    {
                        foreach (int id in jobsIds)
                        {
                            var job = _pendingJobs.Find(x => x.Id == id);
                            if (job != null)
                                _pendingJobs.Remove(job);
                        }
                    }
                }

                if (removedJobs != 0)
                    RaiseJobsChanged();

                return removedJobs;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An unexpected error while deleting jobs | Error={Message}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Passes a copy, so Delete iterates its own list while it removes entries from
        /// _pendingJobs.
        /// </summary>
        public Task<int> DeleteAll()
        {
            lock (_lock)
            {
                if (_pendingJobs.Count == 0)
                    return Task.FromResult(0);
                return Delete(_pendingJobs.ToList());
            }
        }

        /// <summary>
        /// Prints in batches of 200 and gathers the scripts from every non-null result; it returns
        /// null when no batch produced a script.
        /// </summary>
        public async Task<JobScriptInteractionCollection?> Print(IEnumerable<Job> jobs, int? projectId, string? accountReference, CancellationToken ct = default)
        {
            try
            {
                bool jobsChanged = false;

                var jobsScriptCollection = new JobScriptInteractionCollection() { Scripts = [] };

                foreach (var batch in jobs.Chunk(200))
                {
                    _logger.LogInformation("Printing jobs... | ProjectId={ProjectId} | AccountReference={AccountReference} | JobsIds={JobsIds}", projectId, accountReference, batch.Select(job => job.Id));

                    var jobsIds = batch.Select(j => j.Id).ToArray();
                    var result = await _restApiClient.PrintJobs(jobsIds, projectId, accountReference, ct);
                    // A null result drops that batch's job ids from the local list instead of
                    // adding scripts.
                    if (result == null)
                    {
                        lock (_lock)
                        {
                            foreach (var job in jobs)
                            {
                                _pendingJobs.RemoveAll(x => jobsIds.Contains(x.Id));
                                jobsChanged = true;
                            }
                        }
                        continue;
                    }

                    jobsScriptCollection.Scripts.AddRange(result.Scripts);
                }

                if (jobsChanged)
                    RaiseJobsChanged();

                // Count is set from the gathered scripts, because batches are merged by hand.
                jobsScriptCollection.Count = jobsScriptCollection.Scripts.Count;
                return jobsScriptCollection.Scripts.Count != 0 ? jobsScriptCollection : null;
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Error while printing the jobs. | JobIds={Id} | Error={Message}", jobs.Select(job => job.Id), ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Sends every pending id in one call, with no batching. Pending jobs that get no script
        /// back are removed, and a null result removes all of them. For example, with pending jobs
        /// 1, 2 and 3 and a script only for job 2, jobs 1 and 3 are dropped.
        /// </summary>
        public async Task<JobScriptInteractionCollection?> PrintAll(int? projectId, string? accountReference)
        {
            // Declared before the try block so that the catch block can log the ids.
            int[] jobsIds = [];

            try
            {
                lock (_lock)
                {
                    jobsIds = _pendingJobs.Select(x => x.Id).ToArray();
                }
                var result = await _restApiClient.PrintJobs(jobsIds, projectId, accountReference);
                var jobsChanged = false;

                var removeJobs = result == null ? jobsIds : jobsIds.Where(jobId =>
                {
                    return !result.Scripts.Exists(script => script.JobId == jobId);
                }).ToArray();

                jobsChanged = removeJobs.Length != 0;

                lock (_lock)
                {
                    _pendingJobs = _pendingJobs.Where(x => !removeJobs.Any(y => y == x.Id)).ToList();
                }

                if (jobsChanged)
                    RaiseJobsChanged();

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Error while printing the jobs. | JobIds={Id} | Error={Message}", jobsIds, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// A non-null answer is returned and leaves the list untouched. A null answer removes the
        /// job locally, and JobsChanged is raised only if the job was still present.
        /// </summary>
        public async Task<JobScriptInteractionCollection?> ProcessScript(Job job, Answers answer)
        {
            try
            {
                _logger.LogInformation("Processing job script... | JobId={JobId}", job.Id);
                var scriptCollection = await _restApiClient.AnswerQuestions(job.Id, answer);

                if (scriptCollection != null)
                    return scriptCollection;

                lock (_lock)
                {
                    var removeJob = _pendingJobs.Find(x => x.Id == job.Id);
                    if (removeJob == null)
                        return scriptCollection;
                    _pendingJobs.Remove(removeJob);
                }
                RaiseJobsChanged();

                return scriptCollection;
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Error while processing job script. | JobId={JobId} | Error={Message}", job.Id, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Copies the list under the lock and invokes the event outside it, so handlers get a
        /// stable list and can call back into the repository.
        /// </summary>
        private void RaiseJobsChanged()
        {
            List<Job>? jobs;
            lock (_lock)
            {
                jobs = _pendingJobs.ToList();
            }
            JobsChanged?.Invoke(this, jobs);
        }

        #region IDisposable

        private bool _disposedValue;

        /// <summary>
        /// Repeated calls do nothing after the first; the watcher is unsubscribed only on the
        /// disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _jobListChangedNotificationWatcher.JobListChanged -= OnJobListChanged;
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable
    }
}
