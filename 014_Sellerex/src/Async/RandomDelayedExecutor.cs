using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Sellerex.Async;

public class RandomDelayedOptions
{
    public TimeSpan MinRandom { get; set; }

    public TimeSpan MaxRandom { get; set; }
}

/// <summary>
/// Runs the action once after a random delay, so a burst of triggers from many clients does not hit
/// the server at once. Triggers while a run is pending join that run.
/// </summary>
public sealed class RandomDelayedExecutor : IDisposable
{
    private readonly string _name;
    private readonly Func<CancellationToken, Task> _action;
    private readonly RandomDelayedOptions _options;
    private readonly ILogger _logger;
    private readonly CancellationTokenSource _cts = new();
    private readonly object _lock = new();
    private bool _pending;

    public RandomDelayedExecutor(string name, Func<CancellationToken, Task> action, RandomDelayedOptions options, ILogger logger)
    {
        _name = name;
        _action = action;
        _options = options;
        _logger = logger;
    }

    public void StartTimerExecution()
    {
        lock (_lock)
        {
            if (_pending || _cts.IsCancellationRequested)
            {
                return;
            }

            _pending = true;
        }

        var min = _options.MinRandom.Ticks;
        var max = Math.Max(min, _options.MaxRandom.Ticks);
        var delay = TimeSpan.FromTicks(Random.Shared.NextInt64(min, max + 1));
        _logger.LogDebug("Execution scheduled. | Name={Name} | Delay={Delay}", _name, delay);
        _ = RunAsync(delay, _cts.Token);
    }

    private async Task RunAsync(TimeSpan delay, CancellationToken ct)
    {
        try
        {
            await Task.Delay(delay, ct).ConfigureAwait(false);
            lock (_lock)
            {
                _pending = false;
            }

            await _action(ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Delayed execution failed. | Name={Name} | Error={Message}", _name, ex.Message);
        }
    }

    public void Dispose()
    {
        _cts.Cancel();
        _cts.Dispose();
    }
}

public class RandomDelayedExecutorFactory
{
    private readonly IOptions<RandomDelayedOptions> _options;
    private readonly ILogger<RandomDelayedExecutor> _logger;

    public RandomDelayedExecutorFactory(IOptions<RandomDelayedOptions> options, ILogger<RandomDelayedExecutor> logger)
    {
        _options = options;
        _logger = logger;
    }

    public RandomDelayedExecutor Create(string name, Action action)
    {
        return Create(name, _ =>
        {
            action();
            return Task.CompletedTask;
        });
    }

    public RandomDelayedExecutor Create(string name, Func<CancellationToken, Task> action)
    {
        return new RandomDelayedExecutor(name, action, _options.Value, _logger);
    }
}
