/*
 * Describes one spooled print job as the monitor sees it: its printer, user, document name, size,
 * processing info and creation time.
 */
using DesktopClient.Service.JobProcessor.Models;

namespace DesktopClient.PrintMonitor;

public interface ILocalPrintMonitoringJob
{
    uint Id { get; }
    string PrinterName { get; set; }
    string UserName { get; set; }
    string Name { get; set; }
    long Size { get; set; }
    JobInfo JobInfo { get; set; }
    DateTime Created { get; set; }
}
