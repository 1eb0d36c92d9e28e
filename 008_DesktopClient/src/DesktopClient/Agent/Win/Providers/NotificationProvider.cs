/*
 * Shows notification windows one at a time on the UI dispatcher captured at construction. If a
 * notification is already showing, new ones go into the base class's queue instead of opening
 * another window. Closing a window clears the busy flag and passes on to the base class's close
 * handling, with both steps done under the same lock that ShowNotification uses.
 */
using System;
using DesktopClient.Agent.Library.Providers.Notification;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Win.UiWindows;
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Options;
using Microsoft.UI.Dispatching;

namespace DesktopClient.Agent.Win.Providers;

internal class NotificationProvider : Library.Providers.Notification.NotificationProvider
{
    private readonly AppOptions _appOptions;
    private readonly object _lock = new();
    private readonly DispatcherQueue _dispatcherQueue;
    /// <summary>
    /// True while a notification window is open. It is read and written only under _lock.
    /// </summary>
    private bool _notificationOnGoing;

    public NotificationProvider(IOptions<AppOptions> appOptions, SubscriberProxy<IPrintServerMessagingClient> printServerMessagesProxy, UserSessionManager userSessionManager, IHostnameProvider hostnameProvider)
       : base(userSessionManager, printServerMessagesProxy, hostnameProvider)
    {
        // Construction must happen on the UI thread, since GetForCurrentThread returns null on a
        // thread without a dispatcher queue.
        _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
        _appOptions = appOptions.Value;
    }

    protected override void OnWindowClosed(object? sender, bool? result)
    {
        // Clearing the flag and the base handling happen together under the lock, so a
        // notification being enqueued at the same moment sees a consistent state.
        lock (_lock)
        {
            _notificationOnGoing = false;
            OnWindowsClosedInternally(sender, result);
        }
    }

    protected override void ShowNotification(Shared.Models.Notification notification, EventHandler<bool?>? handler)
    {
        // The work runs later on the UI thread, and the boolean returned by TryEnqueue is ignored.
        _dispatcherQueue.TryEnqueue(() =>
        {
            lock (_lock)
            {
                if (_notificationOnGoing)
                {
                    _notificationQueue.Enqueue(new NotificationWithHandler
                    {
                        EventHandler = handler,
                        Notification = notification,
                    });
                    return;
                }

                _notificationOnGoing = true;

                var notificationWindow = new NotificationWindow(notification, _appOptions);
                notificationWindow.Closed += (sender, args) =>
                {
                    // The window's Result is reported to the caller's handler, if any, when the
                    // window closes.
                    var result = (sender as NotificationWindow)!.Result;
                    handler?.Invoke(sender, result);
                };
                notificationWindow.Show();
            }
        });
    }
}
