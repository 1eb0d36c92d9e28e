/*
 * Intervals for Spooler: purge every 4 hours, delete files older than 5 days, and poll the spooler
 * process every 500 ms by default.
 */
namespace DesktopClient.PrintMonitor.Windows;

public sealed class SpoolerOptions
{
    public TimeSpan CleanUpSpoolFolderPeriod { get; set; } = TimeSpan.FromHours(4);
    public TimeSpan CleanFilesOlderThan { get; set; } = TimeSpan.FromDays(5);
    public TimeSpan SpoolerServiceStateCheckPeriod { get; set; } = TimeSpan.FromMilliseconds(500);
}
