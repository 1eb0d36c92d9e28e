/*
 * Runs callbacks on the dispatcher queue of the thread that constructed it. For the Func<Task>
 * overload, the returned task completes after the callback's own task finishes.
 */
using Microsoft.UI.Dispatching;
using System.Threading.Tasks;
using CommunityToolkit.WinUI;
using DesktopClient.Agent.Library.Providers;

namespace DesktopClient.Agent.Win.Providers;

internal class UiThreadProvider : IUiThreadProvider
{
    private readonly DispatcherQueue _dispatcherQueue;

    public UiThreadProvider()
    {
        // This must be constructed on the UI thread, so that later callbacks marshal there.
        _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
    }

    public Task InvokeAsync(System.Func<Task> callback)
    {
        return _dispatcherQueue.EnqueueAsync(callback);
    }

    public Task InvokeAsync(System.Action callback)
    {
        return _dispatcherQueue.EnqueueAsync(callback);
    }
}
