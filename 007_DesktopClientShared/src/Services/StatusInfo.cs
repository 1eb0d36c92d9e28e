namespace DesktopClient.Shared.Services;

public class StatusInfo
{
    public ConnectionStateInfo PrintServerInfo { get; set; } = new();

    /// <summary>
    /// Null when no central server is used.
    /// </summary>
    public ConnectionStateInfo? CentralServerInfo { get; set; }
}
