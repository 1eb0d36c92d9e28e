/*
 * Sends notifications through a notification provider, either as given or after turning
 * translation keys into text. The key-based overloads pass through LocalizeNotification, which
 * looks up the title, body and button labels with the translation provider and builds an
 * interactive or a plain notification. Interactive sends return the provider's bool task; plain
 * sends return nothing.
 */
using DesktopClient.Agent.Library.Providers.Notification;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Services;

namespace DesktopClient.Agent.Library.Services
{
    public class NotificationService : INotificationService
    {
        private readonly NotificationProvider _notificationProvider;
        private readonly ITranslationProvider _translationProvider;

        public NotificationService(NotificationProvider notificationProvider, ITranslationProvider translationProvider)
        {
            _notificationProvider = notificationProvider;
            _translationProvider = translationProvider;
        }

        public Task<bool> SendInteractiveNotification(InteractiveNotification notification)
        {
            return _notificationProvider.ShowInteractiveNotification(notification);
        }

        public Task<bool> SendInteractiveNotification(NotificationWithTranslationsKeys notification)
        {
            // Passing true makes LocalizeNotification build an InteractiveNotification, so the yes
            // and cancel button keys are translated as well.
            return _notificationProvider.ShowInteractiveNotification(LocalizeNotification(notification, true));
        }

        public void SendNotification(Notification notification)
        {
            _notificationProvider.ShowNonInteractiveNotification(notification);
        }

        public void SendNotification(NotificationWithTranslationsKeys notification)
        {
            // Passing false builds a plain Notification, so any button keys on the input are
            // ignored.
            _notificationProvider.ShowNonInteractiveNotification(LocalizeNotification(notification, false));
        }

        private Notification LocalizeNotification(NotificationWithTranslationsKeys notification, bool interactive)
        {
            var title = _translationProvider.GetTranslation(notification.TitleKey);
            // The title key is always looked up, but a null body key gives a null body without
            // calling the translation provider.
            var body = notification.BodyKey == null ? null : _translationProvider.GetTranslation(notification.BodyKey);

            if(interactive)
            {
                // Each button label is translated only when its key is present, otherwise null.
                // Title and body parameters pass through untranslated, and the timeout is cut to
                // whole seconds, so 2.7 s becomes 2.
                return new InteractiveNotification(title,
                                                   body,
                                                   notification.YesButtonKey == null ? null : _translationProvider.GetTranslation(notification.YesButtonKey),
                                                   notification.CancelButtonKey == null ? null : _translationProvider.GetTranslation(notification.CancelButtonKey),
                                                   notification.Titleparam,
                                                   notification.Bodyparam,
                                                   (int)notification.Timeout.TotalSeconds);
            }
            else
            {
                return new Notification(title,
                                        body, notification.Titleparam,
                                        notification.Bodyparam,
                                        (int)notification.Timeout.TotalSeconds);
            }
        }
    }
}
