/*
 * Tracks the windows that WindowsFactory creates so they can all be brought forward together. A
 * window joins the list when it is created. It leaves the list when it closes, or for an
 * IReusableWindow, when it raises WorkFinished. Every list access takes the same lock, because
 * these events and MoveAllToFront may arrive from different threads.
 */
using DesktopClient.Agent.Win.UiWindows;
using Microsoft.UI.Dispatching;

namespace DesktopClient.Agent.Win.Services;

internal class OpenedWindowsMonitor : IDisposable
{
    private bool disposedValue;

    private readonly WindowsFactory _windowFactory;

    private readonly List<BaseWindow> _activeWindows = new();

    private readonly object _lock = new();

    public OpenedWindowsMonitor(WindowsFactory windowFactory)
    {
        _windowFactory = windowFactory;

        _windowFactory.WindowCreated += OnWindowCreated;
    }

    private void OnWindowCreated(object sender, WindowCreatedEventArgs e)
    {
        lock (_lock)
        {
            _activeWindows.Add(e.Window);

            // A reusable window leaves the list on WorkFinished while staying open, so
            // MoveAllToFront does not re-show an idle window.
            if (e.Window is IReusableWindow reusableWindow)
            {
                reusableWindow.WorkFinished += OnReusableWindowFreed;
            }

            e.Window.Closed += OnWindowClosed;
        }
    }

    private void OnReusableWindowFreed(object sender, EventArgs e)
    {
        lock (_lock)
        {
            _activeWindows.Remove((BaseWindow)sender);
        }
    }

    private void OnWindowClosed(object sender, Microsoft.UI.Xaml.WindowEventArgs args)
    {
        lock (_lock)
        {
            var window = (BaseWindow)sender;
            _activeWindows.Remove(window);

            window.Closed -= OnWindowClosed;
        }
    }

    public void MoveAllToFront()
    {
        lock (_lock)
        {
            _activeWindows.ForEach(e => {
                // Show is posted to each window's own DispatcherQueue rather than called directly,
                // because a window must be touched on its UI thread; the lock is held only while
                // the work is queued.
                e.DispatcherQueue.TryEnqueue(new DispatcherQueueHandler(e.Show));
            });
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                // Only the factory subscription is removed; handlers already attached to
                // individual windows stay in place.
                _windowFactory.WindowCreated -= OnWindowCreated;
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
