using DesktopClient.Shared.Models;

namespace DesktopClient.Shared.RestApi.Models.DesktopClientConfiguration;

/// <summary>
/// Client configuration the print server assigns to this computer; its sections are written to the
/// local settings.
/// </summary>
public class ClientConfiguration
{
    public int Id { get; set; }
    public string Name { get; set; }
    public GeneralSettings General { get; set; } = new();
    public JobsSettings Jobs { get; set; } = new();
    public AuthenticationSettings Authentication { get; set; } = new();
    public LocalPrintMonitoringSettings LocalPrintMonitoring { get; set; } = new();
    public FallbackPrintingSettings FallbackPrinting { get; set; } = new();
    public PrinterProvisioningSettings PrinterProvisioning { get; set; } = new();

    public class GeneralSettings
    {
        public ClientMode ClientMode { get; set; }
    }

    public class JobsSettings
    {
        public bool AppendDomain { get; set; }
        public int DeleteJobsAfterDays { get; set; }
        public int MaxSizeOfJobsInMb { get; set; }
        public JobSpoolingMode Mode { get; set; }
    }

    public class AuthenticationSettings
    {
        public LoginMethods LoginMethods { get; set; }
        public BrowserType? Browser { get; set; }
    }

    public class LocalPrintMonitoringSettings
    {
        public bool Enabled { get; set; }
        public ReleaseConditions ReleaseConditions { get; set; }
        public string MonitoredPorts { get; set; }
    }

    public class FallbackPrintingSettings
    {
        public bool Enabled { get; set; }
        public ReleaseConditions ReleaseConditions { get; set; }
        public DevicePort DevicePort { get; set; }
        public Printer[] Printers { get; set; } = [];
    }

    public class PrinterProvisioningSettings
    {
        public bool Enabled { get; set; }
    }
}
