using AppKit;
using DesktopClient.Agent.Library.Providers.Notification;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Services;
using Foundation;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Mac.Providers.Notification;

/// <summary>
/// Overrides base class methods that are  specific to the Mac app.
/// </summary>
public class NotificationProvider : Library.Providers.Notification.NotificationProvider
{
    private NotificationWindowController _windowController;
    private readonly string _brandName;
    private readonly object _lock = new();

    public NotificationProvider(
        IOptions<AppOptions> appOptions,
        UserSessionManager userSessionManager,
        IServerMessagesProxy<IPrintServerMessagingClient> printServerMessagingProxy,
        IHostnameProvider hostnameProvider) : base(userSessionManager, printServerMessagingProxy, hostnameProvider)
    {
        _brandName = appOptions.Value.Brand;
    }

    /// <summary>
    /// Handles the notification if the window controller is null and puts the notification at the queue otherwise.
    /// </summary>
    /// <param name="notification">The notification to be shown</param>
    /// <param name="handler">The handler that will be subscribed automatically to the window closed event</param>
    protected override void ShowNotification(DesktopClient.Shared.Models.Notification notification, EventHandler<bool?> handler)
    {
        // Hops to the main thread. The lock also guards OnWindowClosed, which can arrive from
        // other threads.
        NSRunLoop.Main.BeginInvokeOnMainThread(() =>
        {
            // We are ensuring this code it's happening inside the main thread and we don't need a semaphore to ensure the entire block is thread safe
            lock (_lock)
            {
                // Only one notification is shown at a time. Later ones are queued with their
                // handler until the current window closes.
                if (_windowController != null)
                {
                    _notificationQueue.Enqueue(new Library.Providers.Notification.NotificationProvider.NotificationWithHandler
                    {
                        EventHandler = handler,
                        Notification = notification
                    });
                    return;
                }
                
                _windowController = new NotificationWindowController(notification, _brandName);
                // The handler is attached only when the window is shown; queued items keep theirs
                // for later.
                _windowController.WindowClosed += handler;
                Utils.MoveWindowToFront(_windowController, true);
                _windowController.Window.SetToLeftUpperCorner();
            }
        });
    }
    
    /// <summary>
    /// Set the window controller to null after the notification is closed by the user and continues displaying the next one on the queue
    /// </summary>
    /// <param name="sender">The instance of the sender</param>
    /// <param name="result">The result set by the user closing the window</param>
    protected override void OnWindowClosed(object sender, bool? result)
    {
        lock (_lock)
        {
            // The controller is cleared before the next item is taken, so ShowNotification can
            // display it instead of queueing it again.
            _windowController = null;
            OnWindowsClosedInternally(sender, result);
        }
    }
}
