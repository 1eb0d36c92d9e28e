namespace Sellerex.Async;

/// <summary>
/// Runs the task factory on request without running it twice at once: a request made during a run
/// queues one more run, and further requests join that queued run.
/// </summary>
public sealed class TaskHandler
{
    private readonly Func<Task> _taskFactory;
    private readonly object _lock = new();
    private Task _running = Task.CompletedTask;
    private Task? _queued;

    public TaskHandler(Func<Task> taskFactory)
    {
        _taskFactory = taskFactory;
    }

    public Task Execute()
    {
        lock (_lock)
        {
            if (_queued is not null)
            {
                return _queued;
            }

            if (_running.IsCompleted)
            {
                _running = Task.Run(_taskFactory);
                return _running;
            }

            var previous = _running;
            _queued = RunAfterAsync(previous);
            return _queued;
        }
    }

    private async Task RunAfterAsync(Task previous)
    {
        // Leaves Execute first, so _queued is set before this run clears it.
        await Task.Yield();
        try
        {
            await previous.ConfigureAwait(false);
        }
        catch
        {
            // The previous run's failure belongs to its own caller.
        }

        Task run;
        lock (_lock)
        {
            run = Task.Run(_taskFactory);
            _running = run;
            _queued = null;
        }

        await run.ConfigureAwait(false);
    }
}
