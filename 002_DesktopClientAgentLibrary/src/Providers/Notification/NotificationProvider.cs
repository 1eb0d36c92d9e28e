/*
 * Shows desktop notifications through a display step that subclasses implement, and turns server
 * messages into notifications. The constructor subscribes to a topic keyed by this host and the OS
 * user name. On each user login it adds a subscription keyed by the session's username, and it
 * drops that subscription on logout. Incoming messages are shown as non-interactive notifications.
 * Interactive callers await a reset event that the handler sets once the display reports a result.
 * Notifications with their handlers can wait in a protected queue, and OnWindowsClosedInternally
 * shows the next one.
 */
using System;
using System.Threading.Tasks;
using Nito.AsyncEx;
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.Messages.Topics.ClientNotificationCreated;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Services;
using DesktopClient.Agent.Library.SessionManagment;
using System.Collections.Generic;

namespace DesktopClient.Agent.Library.Providers.Notification;

public abstract class NotificationProvider: IDisposable
{
    private bool _disposedValue;
    /// <summary>
    /// Not readonly because every login assigns a new subscription here, and logout disposes it.
    /// </summary>
    private IDisposable _userClientNotificationCreated;
    private readonly IDisposable _clientNotificationCreated;
    private readonly IServerMessagesProxy<IPrintServerMessagingClient> _printServerMessagesProxy;

    /// <summary>
    /// Holds notifications waiting for display in first-in, first-out order, each with the handler
    /// that should receive its result.
    /// </summary>
    protected readonly Queue<NotificationWithHandler> _notificationQueue = new();
    protected struct NotificationWithHandler 
    {
        public EventHandler<bool?> EventHandler { get; set; }
        public DesktopClient.Shared.Models.Notification Notification { get; set; }
    }

    protected NotificationProvider(UserSessionManager userSessionManager, IServerMessagesProxy<IPrintServerMessagingClient> printServerMessagesProxy, IHostnameProvider hostnameProvider)
    {
        _printServerMessagesProxy = printServerMessagesProxy;

        // This subscription lasts as long as the provider, and only Dispose releases it.
        _clientNotificationCreated = _printServerMessagesProxy.Subscribe(new ClientNotificationCreatedTopic(hostnameProvider.Hostname(), Environment.UserName), (ClientNotificationCreated message) => OnClientNotificationCreated(message));


        userSessionManager.UserLogged += OnUserLogged;
        userSessionManager.UserLogout += OnUserLogout;
    }

    private void OnUserLogged(object sender, UserSession e)
    {
        // Username-scoped topic, so notifications sent to the logged-in account arrive alongside
        // the host-scoped ones.
        _userClientNotificationCreated = _printServerMessagesProxy.Subscribe(new ClientNotificationCreatedTopic(e.User.Username), (ClientNotificationCreated message) => OnClientNotificationCreated(message)); 
    }

    private void OnUserLogout(object sender, EventArgs e)
    {
        // Null-conditional, because a logout can arrive before any login has created a
        // subscription.
        _userClientNotificationCreated?.Dispose();
    }



    private void OnClientNotificationCreated(ClientNotificationCreated message)
    {
        // Server notifications carry only a title and text, and they always close after 5 seconds.
        ShowNonInteractiveNotification(new DesktopClient.Shared.Models.Notification(
                                        Title: message.Title,
                                        Body: message.Text,
                                        TimeoutSec: 5
                                        ));

    }

    protected abstract void ShowNotification(DesktopClient.Shared.Models.Notification notification, EventHandler<bool?> handler);

    /// <summary>
    /// Notification without any return.
    /// </summary>
    public void ShowNonInteractiveNotification(DesktopClient.Shared.Models.Notification notification)
    {
        // The subclass's own close hook serves as the handler, so it still runs when no caller
        // waits for a result.
        ShowNotification(notification, OnWindowClosed);
    }

    /// <summary>
    /// Notification that requires return. 
    /// </summary>
    public async Task<bool> ShowInteractiveNotification(DesktopClient.Shared.Models.Notification notification)
    {
        var windowClosedEvent = new AsyncManualResetEvent();

        bool result = false;

        // A null result (for example a window closed without an answer) counts as false. The
        // result is stored before Set, so the awaiting code reads the final value.
        EventHandler<bool?> eventHandler = (object sender, bool? notificationResult) =>
        {
            result = notificationResult ?? false;
            OnWindowClosed(sender, result);
            windowClosedEvent.Set();
        };

        ShowNotification(notification, eventHandler);

        // Completes only when the subclass invokes the handler. There is no timeout here.
        await windowClosedEvent.WaitAsync();

        return result;
    }

    protected void OnWindowsClosedInternally(object sender, bool? result)
    {
        // Checked first because Dequeue on an empty queue throws InvalidOperationException.
        if (_notificationQueue.Count > 0)
        {
            var notification = _notificationQueue.Dequeue();
            // Shows one queued notification per close, so queued items appear one after another.
            ShowNotification(notification.Notification, notification.EventHandler);
        }
    }

    protected abstract void OnWindowClosed(object sender, bool? result);

    protected virtual void Dispose(bool disposing)
    {
        // Makes a second Dispose call do nothing.
        if (!_disposedValue)
        {
            if (disposing)
            {
                _clientNotificationCreated?.Dispose();
                _userClientNotificationCreated?.Dispose();
            }

            _disposedValue = true;
        }

    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
