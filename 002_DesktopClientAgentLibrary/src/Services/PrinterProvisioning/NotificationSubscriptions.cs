/*
 * Combinable bit flags. None is 0, and All sets all five bits, giving 1+2+4+8+16 = 31.
 */
using System;

namespace DesktopClient.Agent.Library.Services.PrinterProvisioning;

[Flags]
public enum NotificationSubscriptions
{
    None = 0,
    DriverStoreChanged = 1,
    PrinterProvisioningProfilesChanged = 2,
    PrinterProvisioningModeChanged = 4,
    UserLogged = 8,
    PublicPrivateModeChanged = 16,
    All = DriverStoreChanged | PrinterProvisioningProfilesChanged | PrinterProvisioningModeChanged | UserLogged | PublicPrivateModeChanged
}
