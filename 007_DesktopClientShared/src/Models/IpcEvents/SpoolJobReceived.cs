using DesktopClient.Shared.Models.Jobs;

namespace DesktopClient.Shared.Models.IpcEvents;

/// <summary>
/// Event raised when a spooled job arrives.
/// </summary>
public class SpoolJobReceived
{
    public SpoolJob SpoolJob { get; init; }
}
