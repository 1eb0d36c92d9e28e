using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.Services.PrinterProvisioning;

/// <summary>
/// Notification sets the agent subscribes to, combined as bit flags.
/// </summary>
public static class ListeningModes
{
    /// <summary>
    /// Restrictive mode with limited number of notification that the client can receive. Same mode as was used in SPOC
    /// </summary>
    [Obsolete]
    public static readonly NotificationSubscriptions PublicDeprecated = NotificationSubscriptions.PrinterProvisioningModeChanged
                                                                        | NotificationSubscriptions.PublicPrivateModeChanged;

    /// <summary>
    /// Default mode if no compliance policy is applied. Same mode as PM/OSS has.
    /// </summary>
    public static readonly NotificationSubscriptions Public3P = NotificationSubscriptions.DriverStoreChanged
                                                                | NotificationSubscriptions.PrinterProvisioningProfilesChanged
                                                                | NotificationSubscriptions.PrinterProvisioningModeChanged
                                                                | NotificationSubscriptions.PublicPrivateModeChanged;

    /// <summary>
    /// Private OSP mode with all of the notification that the client can receive and complete feature set
    /// </summary>
    public static readonly NotificationSubscriptions Private = NotificationSubscriptions.All;
}
