using Microsoft.Extensions.Logging;

namespace Sellerex.Async;

/// <summary>
/// Processes queued items one at a time, in the order they were enqueued.
/// </summary>
public sealed class TaskQueuedExecutor<T>
{
    private readonly ILogger _logger;
    private readonly Func<T, CancellationToken, Task> _action;
    private readonly LinkedList<(string Key, T Item)> _queue = new();
    private readonly SemaphoreSlim _signal = new(0);
    private readonly object _lock = new();
    private (string Key, T Item)? _current;
    private CancellationTokenSource? _cts;
    private Task _worker = Task.CompletedTask;

    public TaskQueuedExecutor(ILogger logger, Func<T, CancellationToken, Task> action)
    {
        _logger = logger;
        _action = action;
    }

    public Task StartAsync()
    {
        _cts = new CancellationTokenSource();
        _worker = Task.Run(() => RunAsync(_cts.Token));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Stops taking items and waits for the one being processed.
    /// </summary>
    public async Task StopAsync()
    {
        if (_cts is null)
        {
            return;
        }

        await _cts.CancelAsync().ConfigureAwait(false);
        await _worker.ConfigureAwait(false);
        _cts.Dispose();
        _cts = null;
    }

    public void Enqueue(string key, T item)
    {
        lock (_lock)
        {
            _queue.AddLast((key, item));
        }

        _signal.Release();
    }

    /// <summary>
    /// The item being processed and the queued items for the key.
    /// </summary>
    public IEnumerable<T> GetItemsForKey(string key)
    {
        lock (_lock)
        {
            var items = new List<T>();
            if (_current is { } current && current.Key == key)
            {
                items.Add(current.Item);
            }

            items.AddRange(_queue.Where(x => x.Key == key).Select(x => x.Item));
            return items;
        }
    }

    private async Task RunAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                await _signal.WaitAsync(ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            (string Key, T Item) next;
            lock (_lock)
            {
                next = _queue.First!.Value;
                _queue.RemoveFirst();
                _current = next;
            }

            try
            {
                await _action(next.Item, ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Processing queued item failed. | Key={Key} | Error={Message}", next.Key, ex.Message);
            }
            finally
            {
                lock (_lock)
                {
                    _current = null;
                }
            }
        }
    }
}
