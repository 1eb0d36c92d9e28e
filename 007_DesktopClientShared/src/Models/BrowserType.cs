namespace DesktopClient.Shared.Models;

public enum BrowserType
{
    Embedded,
    System
}
