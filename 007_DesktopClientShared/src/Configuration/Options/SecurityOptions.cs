namespace DesktopClient.Shared.Configuration.Options;

/// <summary>
/// Bound from the "Security" section.
/// </summary>
public class SecurityOptions
{
    public SecurityMode SecurityMode { get; set; }
}
