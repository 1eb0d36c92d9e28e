using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DesktopClient.Shared.RestApi.Models.ServerConfig;

/// <summary>
/// Print-server settings the client follows. The sections compare by value, so ServerConfigChanged
/// can tell which of them changed.
/// </summary>
public class ServerConfig
{
    [JsonConverter(typeof(VersionConverter))]
    public Version Version { get; set; }

    public Accounting Accounting { get; set; } = new(default);

    public Credit Credit { get; set; } = new(false);

    public Quota Quota { get; set; } = new(false);

    public Projects Projects { get; set; } = new(false, false);

    public Users Users { get; set; } = new(false);

    public Personalization Personalization { get; set; } = new(string.Empty);

    public PrinterProvisioning PrinterProvisioning { get; set; } = new(false);

    public JobsIppSetting IppsJobs { get; set; } = new(false);

    public DesktopClientSettings DesktopClient { get; set; } = new();

    public Locale Locale { get; set; }

    public Network Network { get; set; } = new();

    public LocalPrintMonitoring LocalPrintMonitoring { get; set; } = new();
}

public record Accounting(AccountingMode Mode);

public enum AccountingMode
{
    Standard,
    ClientIcon
}

public record Credit(bool Enabled);

public record Quota(bool Enabled);

public record Projects(bool Enabled, bool ScanWithoutProjects);

public record Users(bool UserCanChangePin);

public record Personalization(string LogoUrl);

/// <summary>
/// Link the client shows to the user, with its title.
/// </summary>
public record DesktopClientSettings
{
    public string Title { get; set; }
    public string Link { get; set; }
}

public class Network
{
    public int LprPort { get; set; }
}

public class LocalPrintMonitoring
{
    public bool UserCreatingAllowed { get; set; }
}
