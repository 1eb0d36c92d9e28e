using AppKit;
using DesktopClient.Agent.Library.Providers;

namespace DesktopClient.Agent.Mac.Providers;

public class UiThreadProvider : IUiThreadProvider
{
    /// <summary>
    /// The callback runs on the main thread; the returned task completes once it has finished.
    /// </summary>
    public Task InvokeAsync(Func<Task> callback)
    {
        var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        NSApplication.SharedApplication.InvokeOnMainThread(async () =>
        {
            try { await callback(); tcs.SetResult(); }
            catch (Exception ex) { tcs.SetException(ex); }
        });
        return tcs.Task;
    }

    public Task InvokeAsync(Action callback)
    {
        NSApplication.SharedApplication.InvokeOnMainThread(callback);
        return Task.CompletedTask;
    }

    public Task<T> InvokeAsync<T>(Func<Task<T>> callback)
    {
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        NSApplication.SharedApplication.InvokeOnMainThread(async () =>
        {
            try { tcs.SetResult(await callback()); }
            catch (Exception ex) { tcs.SetException(ex); }
        });
        // The returned task completes with the callback's result once it has run on the main thread.
        return tcs.Task;
    }
}
