using System.Runtime.CompilerServices;
using Nito.AsyncEx;

namespace Sellerex.Async;

/// <summary>
/// An <see cref="AsyncLazy{T}"/> that can be reset to run the factory again, or given a new value.
/// </summary>
public class AsyncLazyResetable<T>
{
    private readonly Func<Task<T>> _factory;
    private readonly AsyncLazyFlags _flags;
    private readonly object _lock = new();
    private AsyncLazy<T> _lazy;

    public AsyncLazyResetable(Func<Task<T>> factory, AsyncLazyFlags flags)
    {
        _factory = factory;
        _flags = flags;
        _lazy = new AsyncLazy<T>(factory, flags);
    }

    public AsyncLazy<T> ValueAsync
    {
        get
        {
            lock (_lock)
            {
                return _lazy;
            }
        }
    }

    public Task<T> Task => ValueAsync.Task;

    public bool IsStarted => ValueAsync.IsStarted;

    public TaskAwaiter<T> GetAwaiter() => Task.GetAwaiter();

    /// <summary>
    /// Drops the cached or running value; the next access starts the factory again.
    /// </summary>
    public void Reset()
    {
        lock (_lock)
        {
            _lazy = new AsyncLazy<T>(_factory, _flags);
        }
    }

    /// <summary>
    /// Replaces the value and returns the previous one (default when it was never started).
    /// </summary>
    public async Task<T> ExchangeAsync(T newValue)
    {
        var replacement = new AsyncLazy<T>(() => System.Threading.Tasks.Task.FromResult(newValue));
        replacement.Start();
        AsyncLazy<T> previous;
        lock (_lock)
        {
            previous = _lazy;
            _lazy = replacement;
        }

        return previous.IsStarted ? await previous : default!;
    }
}
