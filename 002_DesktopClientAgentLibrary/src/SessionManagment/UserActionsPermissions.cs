/*
 * Permission bit flags; All is ~None, so every bit is set, value -1.
 */
using System;

namespace DesktopClient.Agent.Library.SessionManagment;

[Flags]
public enum UserActionsPermissions
{
    None = 0,
    RefreshClientConfiguration = 1 << 0,
    UpdatePrinters = 1 << 1,
    CaptureDrivers = 1 << 2,

    All = ~None
}
