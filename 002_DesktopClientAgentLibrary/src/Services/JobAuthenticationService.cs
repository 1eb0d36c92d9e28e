/*
 * Decides whether a spooled job may be printed. It checks server connectivity, makes sure a user
 * session exists (prompting a login if there is none), then looks up the job's queue through that
 * session's queue repository. AuthorizeJob drives the flow and returns early with ServerOffline or
 * UserRefusedJobs. TryToGetJobQueueAsync maps a missing, offline or failing queue lookup to a
 * result code, or returns a trimmed Queue with no code on success. The server config decides
 * whether the user's access token goes back with the result.
 */
using DesktopClient.Agent.Library.Services.Connection;
using DesktopClient.Agent.Library.Services.Operations;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.RestApi.Models.ServerConfig;
using DesktopClient.Shared.Services.JobAuthenticationService;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using AuthorizationResult = DesktopClient.Shared.Services.JobAuthenticationService.AuthorizationResult;
using IJobAuthenticateService = DesktopClient.Shared.Services.JobAuthenticationService.IJobAuthenticateService;
using Queue = DesktopClient.Shared.Models.Jobs.Queue;

namespace DesktopClient.Agent.Library.Services;

[SuppressMessage("Performance", "CA1848:Use the LoggerMessage delegates")]
internal class JobAuthenticationService : IJobAuthenticateService
{
    private readonly ILogger _logger;
    /// <summary>
    /// Holds the current user session shared with other services; it is read more than once per
    /// call because a login operation can replace the session.
    /// </summary>
    private readonly UserSessionManager _userSessionManager;
    private readonly OperationsFactory _operationsFactory;
    private readonly ConnectionService _connectionService;
    private readonly ServerConfigService _serverConfigService;

    public JobAuthenticationService(ILogger<JobAuthenticationService> logger,
                                    UserSessionManager userSessionManager,
                                    ConnectionService connectionService,
                                    OperationsFactory operationsFactory,
                                    ServerConfigService serverConfigService)
    {
        _logger = logger;
        _userSessionManager = userSessionManager;
        _operationsFactory = operationsFactory;
        _connectionService = connectionService;
        _serverConfigService = serverConfigService;
    }

    /// <summary>
    /// Returns ServerOffline when the connection check throws and UserRefusedJobs when a prompted
    /// login fails; otherwise it combines the queue lookup's code with the username, the queue and,
    /// when required, an access token.
    /// </summary>
    public async Task<AuthorizationResult> AuthorizeJob(SpoolJob job)
    {
        _logger.LogInformation("Authorizing job... | Uuid={Uuid}", job.Uuid);

        try
        {
            // Any exception from the connection check counts as offline; the username is still
            // reported when a session already exists and is null otherwise.
            await _connectionService.EnsureConnectedStateAsync();
        }
        catch
        {
            _logger.LogInformation("Server is offline, skipping job authorization. | Uuid={Uuid} | LoggedUser={LoggedUser}", job.Uuid, _userSessionManager.UserSession?.User.Username);

            return new AuthorizationResult
            {
                Result = Result.ServerOffline,
                Username = _userSessionManager.UserSession?.User.Username
            };
        }

        UserSession? userSession = _userSessionManager.UserSession;

        if (userSession == null)
        {
            _logger.LogInformation("A user is not logged in, requesting a user to login. | Uuid={Uuid}", job.Uuid);

            // The using declaration disposes the login operation when this if block ends.
            using var loginOperation = _operationsFactory.CreateLoginUserOperation();

            bool login = await loginOperation.RunAsync(CancellationToken.None);

            if (!login)
            {
                _logger.LogInformation("User refused to log in, discarding job... | Uuid={Uuid}", job.Uuid);

                return new AuthorizationResult
                {
                    Result = Result.UserRefusedJobs
                };
            }

            // Re-read from the manager after a successful login, since the local variable is still
            // null at this point.
            userSession = _userSessionManager.UserSession;
        }

        var (jobAuthResult, jobQueue) = await TryToGetJobQueueAsync(job, userSession!);

        // Taken from the manager's current session; the token is placed in the result only when
        // the server config requires IPP authentication, and is null otherwise.
        var accessToken = await _userSessionManager.UserSession!.GetUserTokenAsync().ConfigureAwait(false);
        var config = _serverConfigService.ServerConfig;

        // On a successful lookup the code is null, so GetValueOrDefault yields the Result enum's
        // zero member.
        var result = new AuthorizationResult
        {
            Result = jobAuthResult.GetValueOrDefault(),
            Username = userSession!.User.Username,
            Queue = jobQueue,
            UserAccessToken = config.IppsJobs.Ipp.RequireAuthentication ? accessToken?.AccessToken : null
        };

        _logger.LogInformation("Job authorization finished. | Uuid={Uuid} | Username={Username} | Queue={Queue} | AuthorizationResult={AuthorizationResult}", job.Uuid, result.Username, result.Queue?.Name, result.Result);

        return result;
    }

    /// <summary>
    /// A null first element means the queue is usable; every failure path yields a code together
    /// with a null queue.
    /// </summary>
    private async Task<(Result?, Queue?)> TryToGetJobQueueAsync(SpoolJob job, UserSession userSession)
    {
        try
        {
            // A null job.Queue throws here and is caught below, so it ends as AccessDenied.
            var queue = await userSession.QueueRepository.GetQueueAsync(job.Queue!.Name);

            // A queue that does not exist and one the user may not use are both reported as
            // AccessDenied.
            if (queue == null)
            {
                _logger.LogWarning("Queue not found, either doesn't exist or a user doesn't have access to use it. | Queue={Queue} | User={Username}", job.Queue, userSession.User.Username);

                return (Result.AccessDenied, null);
            }

            if (!queue.IsOnline)
            {
                _logger.LogWarning("Queue found but it is offline.| Queue={Queue} | User={Username}", job.Queue, userSession.User.Username);

                return (Result.OfflineQueue, null);
            }

            // Only the name and the IPPS URL are copied; the URL is null when the queue has no
            // Ipps protocol options.
            return (null, new Queue
            {
                Name = queue.Name,
                IppServerUrl = queue.ProtocolsOptions.Ipps?.Url
            });
        }
        catch (Exception e)
        {
            // Only the exception message is logged, and the error is treated like a denied queue,
            // so the job does not go through.
            _logger.LogError("Error getting user queues information. | User={Username} | Error={Message}", userSession.User.Username, e.Message);

            return (Result.AccessDenied, null);
        }
    }
}
