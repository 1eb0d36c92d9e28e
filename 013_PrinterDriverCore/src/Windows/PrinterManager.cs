/*
 * Installs, removes and lists Windows printers through spooler wrappers, and creates and deletes
 * the ports behind them. Adding first makes sure the spooler runs and removes any printer with the
 * same name. For LPR it then ensures the driver, creates a prefixed port and adds the printer,
 * while IPP printers are added straight from their URI. Removal deletes the printer, then deletes
 * its port when no other printer still refers to it. Initialize sweeps away ports left without
 * printers, and GetDriverCorePrinters picks out managed printers by port prefix or IPP server
 * address.
 */
using DesktopClient.Interop.Windows.Spooler;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PrinterDriverCore.Drivers;
using PrinterDriverCore.Extensions;
using PrinterDriverCore.Models;
using PrinterDriverCore.Printers;
using System.Runtime.Versioning;
using System.ServiceProcess;
using Vanara.PInvoke;
using Sellerex.Storage;

namespace PrinterDriverCore.Windows
{
    [SupportedOSPlatform("windows")]
    class PrinterManager : BasePrinterManager, IPrinterManager
    {
        private readonly PrinterDriverCoreOptions _options;
        private string PortPrefixName => _options.PortPrefixName;
        private const string WindowsSpoolerServiceName = "Spooler";

        private readonly DesktopClient.Interop.Windows.Spooler.IPrintersApi _printersApi;
        private readonly DesktopClient.Interop.Windows.Spooler.IPortsApi _portsApi;
        private readonly DesktopClient.Interop.Windows.Spooler.IDriversApi _driversApi;

        public PrinterManager(ILogger<PrinterManager> logger,
            IOptions<PrinterDriverCoreOptions> options,
            IDriverManager driverManager,
            ITemporaryStorage temporaryStorage,
            IConfigurationManager configurationManager,
            DesktopClient.Interop.Windows.Spooler.IPrintersApi printersApi,
            DesktopClient.Interop.Windows.Spooler.IPortsApi portsApi,
            DesktopClient.Interop.Windows.Spooler.IDriversApi driversApi)
            : base(logger, temporaryStorage, driverManager, configurationManager)
        {
            _options = options.Value;
            _printersApi = printersApi;
            _portsApi = portsApi;
            _driversApi = driversApi;
        }

        public void EnsureHealthyState()
        {
            EnsureSpoolerIsRunning();
        }

        public void Initialize()
        {
            try
            {
                // Cleanup failures are logged rather than thrown, so a failed sweep does not stop
                // startup.
                CleanNotUsedPorts();
            }
            catch (Exception e)
            {
                Logger.LogError("Error while cleaning up unused ports. | Error={Message}", e.Message);
            }
        }

        private void CleanNotUsedPorts()
        {
            // With an empty prefix every port name would match, so the sweep is skipped rather
            // than deleting unrelated unused ports.
            if (string.IsNullOrEmpty(PortPrefixName)) { return; }

            var printers = _printersApi.EnumPrinters()
                .ToPrinterInfo(_driversApi, _portsApi);

            var ports = _portsApi.EnumPorts();
            // Removing Ports
            var uselessPrinterLprPorts = ports
                .Where(port => port.PortInfo.pPortName.ToString().StartsWith(PortPrefixName))
                .Where(port => !printers.Any(x => x.PortInfo.Name == port.PortInfo.pPortName.ToString()));

            foreach (var port in uselessPrinterLprPorts)
            {
                DeletePort(port.ToPortInfo());
            }

            // A second pass handles ports described as IPP Port and deletes them on the same
            // unused-by-any-printer test; DeletePort ignores IPP failures without logging.
            var uselessPrinterIppPorts = ports
                .Where(port => port.PortInfo.pDescription == "IPP Port")
                .Where(port => !printers
                    .Any(printer => printer.PortInfo.Name == port.PortInfo.pPortName));

            foreach (var port in uselessPrinterIppPorts)
            {
                DeletePort(port.ToPortInfo());
            }
        }

        /// <summary>
        /// Starts the spooler only when it reports Stopped, then waits with no timeout until it
        /// runs. Any failure, including a missing service, comes out as
        /// WindowsSpoolerIsNotRunningException without the original error.
        /// </summary>
        private void EnsureSpoolerIsRunning()
        {
            try
            {
                using var sc = new ServiceController(WindowsSpoolerServiceName);

                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running);
                }
            }
            catch
            {
                throw new WindowsSpoolerIsNotRunningException();
            }
        }

        public async Task AddPrinterAsync(PrinterInfo printer)
        {
            EnsureSpoolerIsRunning();

            // The port name is always the prefix plus the printer name, so a printer named Office
            // gets port PrefixOffice; CreateLprPort may later append a number.
            printer.PortInfo.Name = PortPrefixName + printer.Name;

            // A printer with the same name is removed first, which may also delete its now unused
            // port.
            var installedPrinter = GetPrinters().FirstOrDefault(p => p.Name == printer.Name);
            if (installedPrinter != null)
            {
                Logger.LogWarning("There is already the printer with the same name. The current one will be removed. | Name={PrinterName} | PortName={PortName}",
                    installedPrinter.Name, installedPrinter.PortInfo.Name);

                await RemovePrinterAsync(installedPrinter);
            }

            switch (printer.PortInfo.PortType)
            {
                case PortType.Lpr:
                    // Driver and port must exist before AddLprPrinter, because the spooler printer
                    // refers to both by model and port name.
                    await this.DriverManager
                        .EnsureInstalledPrinterDriverAsync(printer.PrinterDriverInfo)
                        .ConfigureAwait(continueOnCapturedContext: false);

                    CreateLprPort(printer);
                    AddLprPrinter(printer);
                    break;
                case PortType.Ipp:
                    // IPP printers get no driver install or port creation here; the spooler call
                    // works from the URI alone.
                    AddIppPrinter(printer);
                    break;
                default:
                    throw new NotSupportedException($"Printer cannot be created. Port type {printer.PortInfo.PortType} is not supported.");
            }
        }

        /// <summary>
        /// Returns false and leaves the port in place when any installed printer still uses it by
        /// name; otherwise returns whether the deletion succeeded.
        /// </summary>
        private bool TryCleanPort(PortInfo portInfo)
        {
            var printersUsingPort = GetPrinters()
                .Where(x => x.PortInfo.Name == portInfo.Name)
                .Select(x => x.Name);
            if (printersUsingPort.Any())
            {
                Logger.LogWarning("Port can't be removed as it is used by other printers. | Port={PortName} | UsedByPrinters={PortUsedByPrinters}", portInfo.Name, printersUsingPort);
                return false;
            }

            return DeletePort(portInfo);
        }

        private void AddLprPrinter(PrinterInfo printer)
        {
            Logger.LogDebug("Creating LPR printer... | Name={PrinterName} | PortName={PortName} | DriverModel={DriverModel}",
                printer.Name, printer.PortInfo.Name, printer.PrinterDriverInfo.Model);

            _printersApi.AddPrinter(printer.Name, printer.PortInfo.Name, printer.PrinterDriverInfo.Model, WellKnownAttributes.RequiredAttributes, null);

            Logger.LogInformation("LPR Printer created | Name={PortName} | HostAddress={HostAddress} | QueueName={QueueName}",
                printer.PortInfo.Name,
                printer.PortInfo.Address,
                printer.PortInfo.Queue);
        }

        private void AddIppPrinter(PrinterInfo printer)
        {
            Logger.LogDebug("Creating IPP printer... | Name={PrinterName} | PrinterUri={PrinterUri}",
                printer.Name, printer.PortInfo.Address);

            _printersApi.AddPrinter(printer.PortInfo.Uri, printer.Name, WellKnownAttributes.RequiredAttributes, null);

            Logger.LogInformation("IPP Printer created | Name={PrinterName} | PrinterUri={PrinterUri}",
                printer.Name,
                printer.PortInfo.Address);
        }

        private void CreateLprPort(PrinterInfo printer)
        {
            // Port names are compared ignoring case here.
            Func<string, string, bool> comparePort = (p1, p2) => p1.Equals(p2, StringComparison.InvariantCultureIgnoreCase);

            var portsInfo = _portsApi.EnumPorts();
            var printerPort = portsInfo.FirstOrDefault(port => comparePort(port.PortInfo.pPortName, printer.PortInfo.Name));
            if (printerPort != null)
            {
                var portInfo = printerPort.ToPortInfo();
                // An existing port equal to the wanted one is reused as it is.
                if (portInfo == printer.PortInfo) { return; }

                // A port that cannot be freed gets a numeric suffix instead: if PrefixOffice and
                // PrefixOffice1 both exist, the suffix rises to 2 and the new port is
                // PrefixOffice2.
                if (!TryCleanPort(portInfo))
                {
                    int suffix = 1;
                    while (portsInfo.FirstOrDefault(port => comparePort(port.PortInfo.pPortName, printer.PortInfo.Name + suffix)) != null)
                    {
                        suffix++;
                    }

                    printer.PortInfo.Name += suffix;
                }
            }

            Logger.LogDebug("Creating print port... | Name={PortName} | HostAddress={HostAddress} | QueueName={QueueName}",
                printer.PortInfo.Name, printer.PortInfo.Address, printer.PortInfo.Queue);

            // LPR ports need PortInfo.Port to be set; Value throws when it is null.
            _portsApi.AddLprPort(printer.PortInfo.Name, printer.PortInfo.Address, printer.PortInfo.Queue, printer.PortInfo.Port!.Value);

            Logger.LogInformation("Port created | Name={PortName} | HostAddress={HostAddress} | QueueName={QueueName}",
                printer.PortInfo.Name,
                printer.PortInfo.Address,
                printer.PortInfo.Queue);
        }

        public override IEnumerable<PrinterInfo> GetPrinters()
        {
            return _printersApi.EnumPrinters().ToPrinterInfo(_driversApi, _portsApi);
        }

        /// <summary>
        /// Runs synchronously and returns a completed task; a printer that is not installed is only
        /// logged.
        /// </summary>
        public Task RemovePrinterAsync(PrinterInfo printer)
        {
            EnsureSpoolerIsRunning();

            var printers = GetPrinters();
            var installedPrinter = printers.FirstOrDefault(x => x.Name == printer.Name);
            if (installedPrinter == null)
            {
                Logger.LogDebug("Printer not found, removing printer skipped. | Printer={Printer}", printer.Name);
                return Task.CompletedTask;
            }

            Logger.LogDebug("Removing printer... | Printer={Printer}", printer.Name);
            _printersApi.DeletePrinter(printer.Name);
            Logger.LogInformation("Printer removed | Printer={Printer}", printer.Name);

            // The other printers come from the snapshot taken before deletion, so the removed
            // printer never keeps its own port alive.
            RemovePortIfNotUsed(installedPrinter.PortInfo, printers.Where(x => x.Name != printer.Name));

            return Task.CompletedTask;
        }

        private void RemovePortIfNotUsed(PortInfo portInfo, IEnumerable<PrinterInfo> printersInfo)
        {
            var printersUsingPort = printersInfo.Where(x => x.PortInfo.Name == portInfo.Name);
            if (!printersUsingPort.Any())
            {
                DeletePort(portInfo);
                return;
            }

            Logger.LogDebug("Port was not removed due more than one printer uses it | Port={Port} | UsedByPrinters={Printers}",
                portInfo.Name, printersUsingPort.Select(x => x.Name));
        }

        /// <summary>
        /// Never throws: every failure returns false, and only failures on non-IPP ports are
        /// logged.
        /// </summary>
        private bool DeletePort(PortInfo portInfo)
        {
            try
            {
                _portsApi.DeletePort(portInfo.Name);

                Logger.LogInformation("Port removed | Port={Port}",
                    portInfo.Name);

                return true;
            }
            catch (Exception e)
            {
                if (portInfo.PortType == PortType.Ipp) { return false; }

                Logger.LogError("Error while removing printer port | Port={Port} | Error={Message}",
                    portInfo.Name,
                    e.Message);

                return false;
            }
        }

        public IEnumerable<PrinterInfo> GetDriverCorePrinters() =>
            GetPrinters().Where(printer =>
            {
                var portInfo = printer.PortInfo;
                // Skips printers whose port data could not be resolved.
                if (portInfo == null!)
                {
                    return false;
                }

                // With an empty prefix any named port matches, because every string starts with
                // the empty string.
                bool isLpr = !string.IsNullOrEmpty(portInfo.Name) && portInfo.Name.StartsWith(PortPrefixName, StringComparison.OrdinalIgnoreCase);
                // IPP printers count only when an IPP server URL is configured and the printer
                // address begins with it, ignoring case.
                bool isIpp = portInfo.PortType == PortType.Ipp
                    && _options.IppServerUrl != null
                    && !string.IsNullOrEmpty(portInfo.Address)
                    && portInfo.Address.StartsWith(_options.IppServerUrl?.ToString(), StringComparison.OrdinalIgnoreCase);

                return isLpr || isIpp;
            });
    }
}
