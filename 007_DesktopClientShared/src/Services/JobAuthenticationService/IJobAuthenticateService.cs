/*
 * Asynchronously authorizes a spool job and returns an authorization result.
 */
using DesktopClient.Shared.Models.Jobs;

namespace DesktopClient.Shared.Services.JobAuthenticationService;

public interface IJobAuthenticateService
{
    Task<AuthorizationResult> AuthorizeJob(SpoolJob job);
}
