namespace DesktopClient.Shared.RestApi.Models;

using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Represents entity with site information which has light site presentation
/// </summary>
public class Site
{
    /// <summary>
    /// Gets or sets the status descriptor (enabled\disabled) of the site
    /// </summary>
    [AllowNull]
    public string Status { get; set; }

    /// <summary>
    /// Gets or sets the name(id) of the site
    /// </summary>
    [AllowNull]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the description of the site
    /// </summary>
    [AllowNull]
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the address of the site
    /// </summary>
    [AllowNull]
    public string Address { get; set; }

    /// <summary>
    /// Gets or sets the information about licenses on the site
    /// </summary>
    public Licenses Licenses { get; set; }

    /// <summary>
    /// Gets or sets the information about replications on the site
    /// </summary>
    public Replications Replications { get; set; }

    /// <summary>
    /// Gets or sets the unique site's identifier
    /// </summary>
    [AllowNull]
    public string Uuid { get; set; }
}
