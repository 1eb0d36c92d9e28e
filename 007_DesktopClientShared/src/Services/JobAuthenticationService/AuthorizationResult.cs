/*
 * Holds an authorization outcome as init-only values: a Result, the username, the queue and a user
 * access token that may be null.
 */
using DesktopClient.Shared.Models.Jobs;

namespace DesktopClient.Shared.Services.JobAuthenticationService;

public class AuthorizationResult
{
	public Result                  Result   { get; init; }
	public string                  Username { get; init; }
	public Queue                   Queue    { get; init; }
	public string?                 UserAccessToken { get; init; }
}
