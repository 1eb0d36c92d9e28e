/*
 * Watches CUPS job events. It starts a receiver of Job on a free local port and registers a job
 * subscription that points at that port. It then raises JobStateChanged once for each job in every
 * received batch. A failure during startup is logged rather than thrown, so the monitor can remain
 * inactive.
 */
using DesktopClient.PrintMonitor.MacOS.Ipp;
using Microsoft.Extensions.Logging;
using System.Runtime.Versioning;

namespace DesktopClient.PrintMonitor.MacOS;

[SupportedOSPlatform("macos")]
internal class PrintJobMonitor
{
    private NotificationReceiver<Job> _notificationReceiver;
    private readonly ILogger _logger;
    private readonly NotificationManager _notificationManager;
    public event EventHandler<Job> JobStateChanged;

    public PrintJobMonitor(ILogger logger, NotificationManager notificationManager)
    {
        _logger = logger;
        _notificationManager = notificationManager;
    }

    public async Task StartAsync()
    {
        _logger.LogInformation("Starting job monitor...");

        try
        {
            var port = NetworkUtils.NextFreePort(0);
            _notificationReceiver = new NotificationReceiver<Job>(_logger, port);
            _notificationReceiver.NotificationReceived += (_, events) => { OnNotificationsReceived(events); };
            // The receiver starts before the subscription is registered, so the listener is
            // already open when CUPS sends its first notifications.
            _notificationReceiver.Start();
            await _notificationManager.RegisterJobSubscription(port);
            _logger.LogInformation("Job monitor started");
        }
        catch (Exception e)
        {
            _logger.LogWarning("Starting printer monitor failed. | Error={Message}", e.Message);
        }
    }

    public void Stop()
    {
        // The null check covers a StartAsync that failed before creating the receiver or that was
        // never called.
        _notificationReceiver?.Stop();
    }

    private void OnNotificationsReceived(List<Job> jobs)
    {
        foreach (var job in jobs)
        {
            JobStateChanged?.Invoke(this, job);
        }
    }
}
