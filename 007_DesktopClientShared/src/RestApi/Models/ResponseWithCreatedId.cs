namespace DesktopClient.Shared.RestApi.Models;

/// <summary>
/// The response gotten from server after creating an entity
/// </summary>
public class ResponseWithCreatedId
{
    /// <summary>
    /// Gets or sets created entity identifier.
    /// </summary>
    public int Id { get; set; }
}
