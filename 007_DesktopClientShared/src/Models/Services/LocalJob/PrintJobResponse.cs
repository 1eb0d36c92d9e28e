/*
 * Print job response with a reject reason, an account reference and optional project and user
 * details.
 */
using DesktopClient.Shared.RestApi.Models;
using Newtonsoft.Json;

namespace DesktopClient.Shared.Models.Services.LocalJob;

public class PrintJobResponse
{
    /// <summary>
    /// Must be present and non-null in JSON, even though its type is nullable.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public required RejectReason? RejectReason { get; init; }

	/// <summary>
	/// The key must appear in JSON, but its value may be null.
	/// </summary>
	[JsonProperty(Required = Required.AllowNull)]
    public required string? AccountReference { get; init; }

    public int? ProjectId { get; init; }

    public int? UserId { get; init; }

    public string? UserName { get; init; }
}
