using Microsoft.Extensions.Options;

namespace Sellerex.Options;

/// <summary>
/// Wraps <see cref="IOptionsMonitor{TOptions}"/>, keeping one current value and notifying listeners
/// only when a reloaded value differs from it.
/// </summary>
public class OptionsMonitorExtended<T> : IDisposable where T : class
{
    private readonly object _lock = new();
    private readonly IDisposable? _innerSubscription;
    private event Action<T>? Changed;
    private T _currentValue;

    public OptionsMonitorExtended(IOptionsMonitor<T> optionsMonitor)
    {
        _currentValue = optionsMonitor.CurrentValue;
        _innerSubscription = optionsMonitor.OnChange(OnInnerChange);
    }

    public T CurrentValue
    {
        get
        {
            lock (_lock)
            {
                return _currentValue;
            }
        }
    }

    public IDisposable OnChange(Action<T> listener)
    {
        Changed += listener;
        return new Subscription(() => Changed -= listener);
    }

    private void OnInnerChange(T value)
    {
        lock (_lock)
        {
            if (Equals(_currentValue, value))
            {
                return;
            }

            _currentValue = value;
        }

        Changed?.Invoke(value);
    }

    public void Dispose()
    {
        _innerSubscription?.Dispose();
    }

    private sealed class Subscription(Action unsubscribe) : IDisposable
    {
        private Action? _unsubscribe = unsubscribe;

        public void Dispose() => Interlocked.Exchange(ref _unsubscribe, null)?.Invoke();
    }
}
