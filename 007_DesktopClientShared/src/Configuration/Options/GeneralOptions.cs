using DesktopClient.Shared.Models;

namespace DesktopClient.Shared.Configuration.Options;

/// <summary>
/// Bound from the "General" section.
/// </summary>
public class GeneralOptions
{
    public ClientMode ClientMode { get; set; }
    public bool DeletePendingJobs { get; set; }
    public TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(30);
}
