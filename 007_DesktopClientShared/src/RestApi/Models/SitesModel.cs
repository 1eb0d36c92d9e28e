namespace DesktopClient.Shared.RestApi.Models;

using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Represents entity with collection of sites with additional properties
/// </summary>
public class SitesModel
{
    /// <summary>
    /// Gets or sets the list of itself sites
    /// </summary>
    [JsonProperty("sites")]
    [AllowNull]
    public List<Site> Sites { get; set; }

    /// <summary>
    /// Gets or sets the count of sites in itself
    /// </summary>
    public int Count { get; set; }
}
