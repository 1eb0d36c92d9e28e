namespace DesktopClient.Shared.RestApi.Models.DriverStore;

/// <summary>
/// The captures stored under one driver set name.
/// </summary>
public class DriversCapturesCollection
{
    public string Name { get; set; }
    public IEnumerable<Capture> Captures { get; set; } = [];
}
