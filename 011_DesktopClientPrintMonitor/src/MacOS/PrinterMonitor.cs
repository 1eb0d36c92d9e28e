/*
 * Keeps the current list of CUPS printers and decides which of them are observed. It listens on a
 * free local port for printer-change notifications and registers a printer subscription for that
 * port. On each notification, and once at startup, it reloads the whole list and swaps it in under
 * the lock. Lookups and port changes take the same lock, so they see either the old list or the
 * new one, never a mix.
 */
using DesktopClient.PrintMonitor.MacOS.Ipp;
using Microsoft.Extensions.Logging;
using System.Runtime.Versioning;
using Sellerex.Extensions;

namespace DesktopClient.PrintMonitor.MacOS;

[SupportedOSPlatform("macos")]
internal class PrinterMonitor
{
    private NotificationReceiver<RssPrinterNotification> _notificationReceiver;
    private readonly ILogger _logger;
    private readonly object _lock = new();
    private List<Printer> _printers = [];
    private string[] _monitoredPorts;
    private readonly NotificationManager _notificationManager;

    /// <summary>
    /// A null or empty port list means every port is monitored.
    /// </summary>
    private bool AllPortsMonitored => _monitoredPorts == null || !_monitoredPorts.Any();

    public PrinterMonitor(ILogger logger, string[] monitoredPorts, NotificationManager notificationManager)
    {
        _logger = logger;
        _monitoredPorts = monitoredPorts;
        _notificationManager = notificationManager;
    }

    public async Task StartAsync()
    {
        _logger.LogInformation("Starting printer monitor...");

        try
        {
            var port = NetworkUtils.NextFreePort(0);
            _notificationReceiver = new NotificationReceiver<RssPrinterNotification>(_logger, port);
            // The handler is async void, so it catches its own exceptions, which would otherwise
            // escape the receiver's try block.
            _notificationReceiver.NotificationReceived += async delegate (object _, List<RssPrinterNotification> _)
            {
                try
                {
                    await RefreshPrinterListAsync();
                }
                catch (Exception e)
                {
                    _logger.LogError("Refreshing printer's list failed. | error={Message}", e.Message);
                }
            };
            _notificationReceiver.Start();
            await _notificationManager.RegisterPrinterSubscription(port);
            // The first load happens here so the list is filled even if no notification ever
            // arrives.
            await RefreshPrinterListAsync();
            _logger.LogInformation("Printer monitor started.");
        }
        catch (Exception e)
        {
            _logger.LogWarning("Starting printer monitor failed. | Error={Message}", e.Message);
        }
    }

    public void Stop()
    {
        _notificationReceiver.Stop();
    }

    public Printer GetObservedPrinter(string printerIdentificator)
    {
        lock (_lock)
        {
            // Matching is exact and case-sensitive on the queue identifier. The method returns
            // null for an unknown printer and also for a known printer that is not observed.
            var printer = _printers.FirstOrDefault(x => x.Identificator == printerIdentificator);
            if (printer == null)
            {
                return null;
            }

            return IsPrinterObserved(printer) ? printer : null;
        }
    }

    public void SetMonitoredPorts(string[] newList)
    {
        lock (_lock)
        {
            // This compares array references, so passing the same array does nothing, while a new
            // array with equal contents still counts as a change and logs the printers again.
            if (_monitoredPorts != newList)
            {
                _monitoredPorts = newList;
                _logger.LogInformation("Monitored ports changed");
                foreach (var printer in _printers)
                {
                    _logger.LogInformation("Name={PrinterName} | IsObserved={IsObserved} | PrinterUriSupported={PrinterUriSupported} | DeviceUri={DeviceUri} ",
                        printer.PrinterName, IsPrinterObserved(printer), printer.PrinterUriSupported, printer.DeviceUri);
                }
            }
        }
    }

    private bool IsPrinterObserved(Printer printer)
    {
        // Localhost printers are never observed. With ports ["hp"], a remote "HP LaserJet" is
        // observed because the name prefix is matched ignoring case, a remote "Canon" is not, and
        // a localhost "HP Local" is not.
        return AllPortsMonitored ? !printer.IsLocalhostPrinter : _monitoredPorts.Exists(port => !printer.IsLocalhostPrinter && (AllPortsMonitored || printer.PrinterName.ToLower()
            .StartsWith(port, StringComparison.InvariantCultureIgnoreCase)));
    }

    public async Task RefreshPrinterListAsync(CancellationToken ct = default)
    {
        _logger.LogInformation("Refreshing printer's list");
        var ippClient = new SharpIpp.SharpIppClient();
        // Only the four attributes read below are requested.
        var request = new SharpIpp.Models.CUPSGetPrintersRequest()
        {
            PrinterUri = Constants.CupsUri,
            RequestedAttributes = ["device-uri", "printer-uuid", "printer-uri-supported", "printer-info"]
        };

        SharpIpp.Models.CUPSGetPrintersResponse response;
        try
        {
            response = await ippClient.GetCUPSPrintersAsync(request, ct);
        }
        catch (Exception e)
        {
            _logger.LogError("Getting printer's list failed. | error={Message}", e.Message);
            // When the request fails, the previous list stays in place.
            return;
        }

        // First throws if a printer lacks any of these attributes. The exception reaches the
        // caller's catch, and the old list is kept.
        var printers = response
            .Sections
            .Where(x => x.Tag == SharpIpp.Protocol.Models.SectionTag.PrinterAttributes)
            .Select(printer => new Printer
            {
                DeviceUri = (string)printer.Attributes.First(x => x.Name == "device-uri").Value,
                PrinterUriSupported = new Uri((string)printer.Attributes.First(x => x.Name == "printer-uri-supported").Value),
                UUID = (string)printer.Attributes.First(x => x.Name == "printer-uuid").Value,
                PrinterName = (string)printer.Attributes.First(x => x.Name == "printer-info").Value
            })
            .ToList();

        foreach (var printer in printers)
        {
            // The observed flag is worked out outside the lock, using whatever ports are set at
            // that moment.
            _logger.LogInformation("Printer added to the list. | Name={PrinterName} | IsObserved={IsObserved} | PrinterUriSupported={PrinterUriSupported} | DeviceUri={DeviceUri}",
                printer.PrinterName, IsPrinterObserved(printer), printer.PrinterUriSupported, printer.DeviceUri);
        }

        lock (_lock)
        {
            // The list is replaced whole rather than merged, so Printer objects handed out earlier
            // keep their old values.
            _printers = printers;
        }
    }
}
