/*
 * Turns connection exceptions into short non-interactive notifications with translated text. A
 * user-not-found error names the missing user, and an HTTP request failure reports the server as
 * unavailable.
 */
namespace DesktopClient.Agent.Library.Providers.UserErrorProviders;

using System;
using DesktopClient.Agent.Library.Exceptions;
using DesktopClient.Agent.Library.Providers.Notification;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi.Exceptions;

public class ConnectionUserErrorProvider : IUserErrorProvider
{
    private readonly ITranslationProvider _translationProvider;
    private readonly NotificationProvider _notificationProvider;

    public ConnectionUserErrorProvider(ITranslationProvider translationProvider, NotificationProvider notificationProvider)
    {
        _translationProvider = translationProvider;
        _notificationProvider = notificationProvider;
    }

    public void ProcessException(Exception ex)
    {
        // The two checks are separate ifs, so an exception that matches both shows both
        // notifications and one that matches neither shows nothing.
        if (ex is Exceptions.UserNotFoundException userNotFoundEx)
        {
            // The detail translation is a format string whose first placeholder takes the missing
            // user's name.
            _notificationProvider.ShowNonInteractiveNotification(
                new Notification(
                    _translationProvider.GetTranslation("Notification.ConnectionErrors.UserNotFound.Title"),
                    string.Format(_translationProvider.GetTranslation("Notification.ConnectionErrors.UserNotFound.Detail"),userNotFoundEx.UserName), default, default, 5));
        }
        if (ex is HttpRequestExtendedException)
        {
            _notificationProvider.ShowNonInteractiveNotification(
                new Notification(
                    _translationProvider.GetTranslation("Notification.ConnectionErrors.ServerUnavailable.Title"),
                    _translationProvider.GetTranslation("Notification.ConnectionErrors.ServerUnavailable.Detail"), default, default, 5));
        }
    }
}
