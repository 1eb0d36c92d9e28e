using DesktopClient.PrintMonitor.MacOS;
using DesktopClient.PrintMonitor.Windows;
using DesktopClient.Service.JobProcessor.JobParser;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DesktopClient.PrintMonitor;

/// <summary>
/// Local print monitoring on the current system: the spooler on Windows, CUPS on macOS; other systems are refused.
/// </summary>
public sealed class PrintMonitor : IDisposable
{
    private readonly IPrintMonitor _monitor;
    private readonly ILogger<PrintMonitor> _logger;
    private readonly object _lock = new();

    public PrintMonitor(
        Func<ILocalPrintMonitoringJob, Task<bool>> canPrintJob,
        Action<ILocalPrintMonitoringJob> accountJob,
        ILogger<PrintMonitor> logger,
        IJobParser jobParser,
        bool jobParserEnabled,
        string[] monitoredPorts,
        IOptions<SpoolerOptions> spoolerOptions)
    {
        _logger = logger;
        if (OperatingSystem.IsWindows())
        {
            _monitor = new WindowsPrintMonitor(canPrintJob, accountJob, logger, jobParser, jobParserEnabled, monitoredPorts, spoolerOptions);
        }
        else if (OperatingSystem.IsMacOS())
        {
            _monitor = new MacPrintMonitor(canPrintJob, accountJob, logger, jobParser, jobParserEnabled, monitoredPorts);
        }
        else
        {
            throw new PlatformNotSupportedException("Local print monitoring runs on Windows and macOS only.");
        }
    }

    public bool Running { get; private set; }

    public void Start()
    {
        lock (_lock)
        {
            if (Running)
            {
                return;
            }

            _monitor.StartAsync().GetAwaiter().GetResult();
            Running = true;
            _logger.LogInformation("Local print monitoring started.");
        }
    }

    public void Stop()
    {
        lock (_lock)
        {
            if (!Running)
            {
                return;
            }

            _monitor.StopAsync().GetAwaiter().GetResult();
            Running = false;
            _logger.LogInformation("Local print monitoring stopped.");
        }
    }

    public void SettingsChanged(bool jobParser, string[] monitoredPorts)
    {
        _monitor.SetSettings(jobParser, monitoredPorts);
    }

    public void Dispose()
    {
        Stop();
        (_monitor as IDisposable)?.Dispose();
    }
}
