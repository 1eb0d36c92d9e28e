/*
 * Holds one subscription's handler and ids. Create builds it from a typed callback, and disposing
 * it raises Disposed so that an owner can drop it.
 */
namespace DesktopClient.Ipc.Common.Messaging;

public class Subscription : IDisposable
{
    public event EventHandler? Disposed;

    public required Action<object> Handler { get; init; }
    public required Type Type { get; init; }
    public required string SubscriptionId { get; init; }
    /// <summary>
    /// Create does not set EventType.
    /// </summary>
    public Type? EventType { get; init; }
    public object? EventData { get; init; }

    public static Subscription Create<T>(
        Action<T> messageHandler,
        string id,
        object? eventData = null)
    {
        // Casts each incoming object to T before calling the handler. A payload of another type
        // throws InvalidCastException.
        Action<object> messageHandlerInternal = (e) => messageHandler((T)e);

        return new Subscription()
        {
            Handler = messageHandlerInternal,
            Type = typeof(T),
            SubscriptionId = id,
            EventData = eventData
        };
    }
    #region IDisposable
    private bool _disposedValue;
    protected virtual void Dispose(bool disposing)
    {
        // The flag makes Dispose idempotent: Disposed fires on the first call only.
        if (!_disposedValue)
        {
            if (disposing)
            {
                Disposed?.Invoke(this, EventArgs.Empty);
            }

            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
