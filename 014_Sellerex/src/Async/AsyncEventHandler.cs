namespace Sellerex.Async;

public delegate Task AsyncEventHandler(object? sender, EventArgs e);

public static class AsyncEventHandlerExtensions
{
    /// <summary>
    /// Runs the subscribers one after another and returns once all of them have finished.
    /// </summary>
    public static async Task InvokeAsync(this AsyncEventHandler? handler, object? sender, EventArgs e)
    {
        if (handler is null)
        {
            return;
        }

        foreach (var subscriber in handler.GetInvocationList().Cast<AsyncEventHandler>())
        {
            await subscriber(sender, e).ConfigureAwait(false);
        }
    }
}
