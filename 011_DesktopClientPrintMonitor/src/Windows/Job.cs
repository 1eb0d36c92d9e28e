using DesktopClient.Service.JobProcessor.Models;
using Microsoft.Extensions.Logging;

namespace DesktopClient.PrintMonitor.Windows;

/// <summary>
/// A spooler job as last enumerated; Created is local time, as the spool file times are compared with it.
/// </summary>
internal class Job(uint id, ILogger logger) : ILocalPrintMonitoringJob
{
    public uint Id { get; } = id;
    public string PrinterName { get; set; }
    public string UserName { get; set; }
    public string Name { get; set; }
    public long Size { get; set; }
    public JobInfo JobInfo { get; set; }
    public DateTime Created { get; set; }
    public JOB_STATUS_DISPLAY Status { get; set; }
    public bool Checked { get; set; }
    public bool? Accepted { get; set; }
    public bool Accounted { get; set; }

    public void Log(string message)
    {
        logger.LogDebug("Job {Id} '{Name}' on {PrinterName}: {Message}", Id, Name, PrinterName, message);
    }
}
