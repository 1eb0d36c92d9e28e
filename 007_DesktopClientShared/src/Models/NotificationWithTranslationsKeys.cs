/*
 * Notification described by translation keys and parameter arrays for title and body, with an
 * optional target user, interactive flag and button keys.
 */
namespace DesktopClient.Shared.Models
{
    public class NotificationWithTranslationsKeys
    {
        public string TitleKey { get; set; }

        public string[] Titleparam { get; set; } = [];

        public string BodyKey { get; set; }

        public string[] Bodyparam { get; set; } = [];

        public string? DestinationUser { get; set; }

        public bool UserInteractive { get; set; }

        public string? YesButtonKey { get; set; }

        public string? CancelButtonKey { get; set; }

        /// <summary>
        /// Defaults to five seconds when not set.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(5);
    }
}
