using AppKit;
using DesktopClient.Agent.Library.Providers;

namespace DesktopClient.Agent.Mac.Providers;

public class UiThreadProvider : IUiThreadProvider
{
    /// <summary>
    /// These return at once with a completed task; the callback runs later on the main thread, and
    /// its completion is not awaited.
    /// </summary>
    public Task InvokeAsync(Func<Task> callback)
    {
        NSApplication.SharedApplication.InvokeOnMainThread(async () => await callback());
        return Task.CompletedTask;
    }

    public Task InvokeAsync(Action callback)
    {
        NSApplication.SharedApplication.InvokeOnMainThread(callback);
        return Task.CompletedTask;
    }

    public Task<T> InvokeAsync<T>(Func<Task<T>> callback)
    {
        T result = default;
        NSApplication.SharedApplication.InvokeOnMainThread(async () => result = await callback());
        // The result is read before the callback has run, so it is default(T) unless the callback
        // completes synchronously.
        return Task.FromResult(result);
    }
}
