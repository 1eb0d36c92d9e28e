namespace DesktopClient.Shared.Models;

public enum ClientMode
{
    Private,
    Public,
    PublicMyPrintJobs,
    Logout,
    Embedded,
    Kiosk
}
