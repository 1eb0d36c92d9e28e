namespace DesktopClient.Shared.RestApi.Models;

using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Project as returned by the server; the two JsonIgnore properties exist only for UI binding.
/// </summary>
public class Project
{
    public int Id { get; set; }
    public bool IsActive { get; set; }

    [AllowNull]
    public string Code { get; set; }

    [AllowNull]
    public string Name { get; set; }

    [AllowNull]
    public string Description { get; set; }

    public bool Favorite { get; set; }

    /// <summary>
    /// Virtual value used only on the UI side.
    /// Computes the visibility of the star.
    /// It is implemented as a property to allow control binding.
    /// </summary>
    [JsonIgnore]
    public bool IsStarVisible => this.Code != "0";

    /// <summary>
    /// True only for names over 40 characters; a null name counts as short.
    /// </summary>
    [JsonIgnore]
    public bool IsNameLong => this.Name != null && this.Name.Length > 40;
}
