namespace DesktopClient.Shared.RestApi.Models;

/// <summary>
/// Represents the number of licenses used on a site
/// </summary>
public class Licenses
{
    /// <summary>
    /// Gets or sets the number of embedded license used on the site
    /// </summary>
    public int Embedded { get; set; }
}
