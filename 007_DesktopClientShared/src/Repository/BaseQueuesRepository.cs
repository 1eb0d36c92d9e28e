/*
 * Caches the print queues, keyed by queue id, behind a resettable async lazy loaded through the
 * supplied callback, and patches that cache from queue-changed messages. Created events, events
 * without a usable id, and changes to ids not in the cache reset it and call OnQueuesRefreshNeeded
 * instead of patching. A version counter, bumped on each load and each reset and compared under an
 * async lock, keeps a patched copy from replacing a cache that was reloaded meanwhile.
 * QueueChanged is raised after a successful patch and from OnDelayedExecutorElapsed.
 */
using Microsoft.Extensions.Logging;

using Nito.AsyncEx;

using Sellerex.Async;
using Sellerex.Extensions;

using DesktopClient.Shared.Models.Messages.Topics.QueueChanged;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.Services;

namespace DesktopClient.Shared.Repository
{
    public abstract class BaseQueuesRepository : IDisposable
    {
        public event EventHandler<Dictionary<int, Queue>>? QueueChanged;

        private readonly Func<CancellationToken, Task<RestApi.Models.QueueCollection>> _getQueuesCallback;

        /// <summary>
        /// With RetryOnFailure a failed load is started again on the next await instead of keeping
        /// the fault.
        /// </summary>
        private readonly AsyncLazyResetable<Dictionary<int, Queue>> _queues;

        private readonly ILogger _logger;

        private readonly IDisposable _queueChanged;

        private readonly AsyncLock _lock = new();

        /// <summary>
        /// OnQueueChanged takes a snapshot of this and drops its work when it has moved.
        /// </summary>
        private int _version;

        private bool disposedValue;

        protected abstract void OnQueuesRefreshNeeded();

        protected BaseQueuesRepository(
            ILogger<BaseQueuesRepository> logger,
            Func<CancellationToken, Task<RestApi.Models.QueueCollection>> getQueuesCallback,
            IMessagingSubscriber messagesSubscriber)
        {
            _logger = logger;
            _getQueuesCallback = getQueuesCallback;

            _queues = new AsyncLazyResetable<Dictionary<int, Queue>>(GetQueues, AsyncLazyFlags.RetryOnFailure);

            // The subscription is released in Dispose(true).
            _queueChanged = messagesSubscriber.Subscribe<Models.Messages.Topics.QueueChanged.QueueChanged>(new QueueChangedTopic(), queueChanged => OnQueueChanged(queueChanged));
        }

        /// <summary>
        /// Only fields the message sets overwrite the queue; null fields keep their current values.
        /// </summary>
        private static void OnQueueUpdated(Models.Messages.Topics.QueueChanged.QueueChanged queueChanged, Queue queue)
        {
            queue.Name = queueChanged.Name ?? queue.Name;
            queue.Type = queueChanged.Type ?? queue.Type;
            queue.State = queueChanged.State ?? queue.State;
            queue.Drivers = queueChanged.Drivers ?? queue.Drivers;

            if (queueChanged.Name != null)
            {
                UpdateQueueProtocols(queue);
            }

            if (queue.Client == null)
            {
                queue.Client = new RestApi.Models.Client();
            }

            // Each flag takes the message value, else the existing value, else false; queue.Client
            // cannot be null here because it was created above.
            queue.Client.Interaction.Project = queueChanged.Client.Interaction.Project ?? queue.Client?.Interaction.Project ?? false;
            queue.Client.Interaction.PaymentAccount = queueChanged.Client.Interaction.PaymentAccount ?? queue.Client?.Interaction.PaymentAccount ?? false;
            queue.Client.Interaction.Script = queueChanged.Client.Interaction.Script ?? queue.Client?.Interaction.Script ?? false;
        }

        private static void UpdateQueueProtocols(Queue queue)
        {
            static Uri ModifyUrlSegment(Uri uri, string newSegment)
            {
                string path = string.Join(string.Empty, uri.Segments.Take(uri.Segments.Length - 1));
                UriBuilder uriBuilder = new UriBuilder(uri)
                {
                    Path = path + newSegment
                };

                return uriBuilder.Uri;
            }

            ProtocolsOptions protocolsOptions = queue.ProtocolsOptions;

            if (protocolsOptions.Ipps != null)
                protocolsOptions.Ipps.Url = ModifyUrlSegment(protocolsOptions.Ipps.Url, queue.Name);

            if (protocolsOptions.Air != null)
                protocolsOptions.Air.Url = ModifyUrlSegment(protocolsOptions.Air.Url, queue.Name);
        }

        public async Task OnDelayedExecutorElapsed(CancellationToken ct)
        {
            try
            {
                // After a reset this await starts a fresh load through the callback.
                Dictionary<int, Queue>? queues = await GetQueuesAsync().ConfigureAwait(false);

                QueueChanged?.Invoke(this, queues);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, and no event is raised.
                _logger.LogError("Refreshing queues failed. | Error={Message}", ex.Message);
            }
        }

        public Task<Dictionary<int, Queue>> ForceUpdateAndGetQueuesAsync()
        {
            // The reset comes first so the returned task is not the one cached before the call.
            _queues.Reset();

            return _queues.Task;
        }

        public async Task<Queue?> GetQueueAsync(string name)
        {
            KeyValuePair<int, Queue> keyValue = (await _queues).FirstOrDefault(keyPair => keyPair.Value.Name == name);

            // A miss yields the default pair with key 0 and a null value, which compares equal to
            // default and gives null; a real match holds a queue, so it never does.
            return keyValue.Equals(default(KeyValuePair<int, Queue>)) ? null : keyValue.Value;
        }

        public Task<Dictionary<int, Queue>> GetQueuesAsync()
        {
            return _queues.Task;
        }

        private async Task<Dictionary<int, Queue>> GetQueues()
        {
            // Bumped before the callback is awaited, so a patch that took its snapshot before this
            // load is dropped.
            _version++;

            IEnumerable<Queue> queues = (await _getQueuesCallback(CancellationToken.None).ConfigureAwait(false)).Queues;
            return queues.ToDictionary(q => q.Id);
        }

        /// <summary>
        /// Returns early when the cache was never loaded, since there is nothing to patch yet;
        /// exceptions inside the try are only logged.
        /// </summary>
        protected async void OnQueueChanged(Models.Messages.Topics.QueueChanged.QueueChanged queueChanged)
        {
            if (!_queues.IsStarted)
            {
                return;
            }

            _logger.LogDebug(
                "Queue changed event received. | Id={QueueId} | EventType={EventType} | Name={QueueName} | State={QueueState} | Interaction={@ClientInteraction}",
                queueChanged.Id,
                queueChanged.EventType,
                queueChanged.Name,
                queueChanged.State,
                queueChanged.Client);

            try
            {
                int version;

                // The lock guards only the version snapshot and refresh decisions; it is released
                // before the possibly slow load is awaited.
                using (await _lock.LockAsync())
                {
                    if (queueChanged.Created())
                    {
                        _logger.LogDebug("Print queue created on the server. It will be updated with a delay.");
                        RequestQueuesRefresh();
                        return;
                    }

                    if (!IdentifiesQueue(queueChanged))
                    {
                        _logger.LogWarning("Queue changed event doesn't identify any print queue. All the queues will be updated with a delay. | Id={QueueId} | EventType={EventType}",
                            queueChanged.Id,
                            queueChanged.EventType);
                        RequestQueuesRefresh();
                        return;
                    }

                    version = _version;
                }

                // Edits go to a JSON clone so readers of the cached dictionary never see a
                // half-applied change; the clone replaces it at the exchange below.
                Dictionary<int, Queue> queues = (await _queues).CloneJson();

                if (!queues.TryGetValue(queueChanged.Id, out Queue? queue))
                {
                    _logger.LogDebug("Changed print queue is not in the list. All the queues will be updated with a delay. | Id={QueueId}", queueChanged.Id);
                    using (await _lock.LockAsync().ConfigureAwait(false))
                    {
                        // If the version moved, a reload was already requested after the snapshot,
                        // so a second refresh is skipped.
                        if (version == _version)
                        {
                            RequestQueuesRefresh();
                        }
                    }
                    return;
                }

                if (queueChanged.Removed())
                {
                    _logger.LogDebug("Print queue removed on the server. | Name={Queue} | Id={QueueId}", queue.Name, queue.Id);
                    queues.Remove(queueChanged.Id);
                }
                else
                {
                    _logger.LogDebug("Print queue updated on the server. | Name={Queue} | Id={QueueId}", queue.Name, queue.Id);
                    OnQueueUpdated(queueChanged, queue);
                }

                using (await _lock.LockAsync().ConfigureAwait(false))
                {
                    // A reload since the snapshot means this copy rests on older data, so it is
                    // discarded without an event.
                    if (version != _version)
                    {
                        return;
                    }

                    await _queues.ExchangeAsync(queues).ConfigureAwait(false);
                }

                QueueChanged?.Invoke(this, queues);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Refreshing queues failed. | Error={Message}", ex.Message);
            }
        }

        private static bool IdentifiesQueue(Models.Messages.Topics.QueueChanged.QueueChanged queueChanged)
        {
            // Id 0 counts as no queue, and only update or removal events can be applied to one
            // entry.
            return queueChanged.Id != 0
                && (queueChanged.Updated() || queueChanged.Removed());
        }

        private void RequestQueuesRefresh()
        {
            // Bumping first makes any in-flight patch discard its copy before the cache is reset.
            _version++;
            _queues.Reset();
            OnQueuesRefreshNeeded();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The message subscription is released only on an explicit Dispose, not from a
                    // finalizer.
                    _queueChanged.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
