/*
 * Shared CUPS settings: a seven-day subscription lifetime, the requesting user name and the local
 * printers endpoint on port 631.
 */
namespace DesktopClient.PrintMonitor.MacOS;

internal static class Constants
{
    public static readonly int SubscriptionLifeTime = (int)TimeSpan.FromDays(7).TotalDays;
    public static readonly string RequestingUserName = "root";
    public static readonly Uri CupsUri = new("http://localhost:631/printers");
}
