/*
 * Handles print requests for local jobs. It builds a Job from a LocalJob, checks the server
 * connection and makes sure a user is logged in where possible. It then validates the job against
 * release conditions and either shows an interaction UI or builds the response from the
 * validation. Fallback printer lookups and print requests share one AsyncLock, so only one of them
 * runs at a time and their login prompts or dialogs do not overlap. When the server is unreachable
 * and nobody is logged in, the job is validated without a session instead of prompting a login.
 */
using DesktopClient.Agent.Library.Jobs;
using DesktopClient.Agent.Library.Providers.Fallback;
using DesktopClient.Agent.Library.Providers.UI;
using DesktopClient.Agent.Library.Services.Connection;
using DesktopClient.Agent.Library.Services.Operations;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.Services.LocalJob;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.Jobs;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;

namespace DesktopClient.Agent.Library.Services;

internal class LocalJobService : ILocalJobService
{
    /// <summary>
    /// Async-compatible lock; awaiting LockAsync returns a disposable that releases the lock at the
    /// end of the using block.
    /// </summary>
    private readonly AsyncLock _semaphore = new AsyncLock();
    private readonly ILogger _logger;
    private readonly JobValidator _jobValidator;
    private readonly UserSessionManager _userSessionManager;
    private readonly OperationsFactory _operationsFactory;
    private readonly JobInteractionProvider _jobInteractionProvider;
    private readonly ConnectionService _connectionService;
    private readonly IFallbackProvider _fallbackProvider;

    public LocalJobService(ILogger<LocalJobService> logger, JobValidator jobValidator, UserSessionManager userSessionManager, ConnectionService connectionService, IFallbackProvider fallbackProvider, OperationsFactory operationsFactory, JobInteractionProvider jobInteractionProvider)
    {
        _logger = logger;
        _jobValidator = jobValidator;
        _userSessionManager = userSessionManager;
        _operationsFactory = operationsFactory;
        _connectionService = connectionService;
        _fallbackProvider = fallbackProvider;
        _jobInteractionProvider = jobInteractionProvider;
    }

    /// <summary>
    /// Release options are applied to the job info before waiting on the lock, then the fallback
    /// provider chooses among the given printers.
    /// </summary>
    public async Task<GetFallbackPrinterResponse> GetFallbackPrinter(LocalJob localJob, IEnumerable<Printer> printers)
    {
        localJob.ReleaseOptions?.ApplyOnJobInfo(localJob.JobInfo);

        using (await _semaphore.LockAsync())
        {
            return await _fallbackProvider.GetFallbackPrinterAsync(localJob, printers);
        }
    }

    public async Task<PrintJobResponse> PrintJobRequest(LocalJob localJob, ReleaseConditions releaseConditions)
    {
        localJob.ReleaseOptions?.ApplyOnJobInfo(localJob.JobInfo);

        // Counts fall back to zero when JobInfo is null, and Copies falls back to 1. For example,
        // ColorCount 3 and MonoCount 5 give PageCount 8, and any positive Duplex value means
        // duplex.
        var job = new Job
        {
            JobInfo = localJob.JobInfo,
            Name = localJob.Name,
            PageCount = (localJob.JobInfo?.ColorCount ?? 0) + (localJob.JobInfo?.MonoCount ?? 0),
            ColorCount = localJob.JobInfo?.ColorCount ?? 0,
            Paper = localJob.JobInfo?.Paper ?? default,
            Duplex = (localJob.JobInfo?.Duplex ?? 0) > 0,
            Copies = localJob.JobInfo?.Copies ?? 1,
            Color = localJob.JobInfo?.Color ?? default(bool)
        };

        // Starts as offline; only a connection check that completes without throwing sets it to
        // true.
        bool isOnline = false;

        try
        {
            await _connectionService.EnsureConnectedStateAsync();

            isOnline = true;
        }
        catch
        {
            _logger.LogDebug("Server is offline. Working in offline mode");
        }

        using (await _semaphore.LockAsync())
        {
            UserSession? userSession = _userSessionManager.UserSession;

            // Offline with no session: validation continues with a null session, so the response
            // carries no user id or name.
            if (!isOnline && userSession == null)
            {
                _logger.LogDebug("Server is offline, skipping login screen");
            }
            else
            {
                // Reached when online or when a session already exists; a login prompt therefore
                // happens only when online with no session.
                if (userSession is null)
                {
                    using var loginOperation = _operationsFactory.CreateLoginUserOperation();

                    bool login = await loginOperation.RunAsync(CancellationToken.None);

                    if (!login)
                    {
                        _logger.LogWarning("User didn't login, the local job was deleted.");

                        return new PrintJobResponse { RejectReason = RejectReason.UserDidNotLogin, AccountReference = null };
                    }

                    // Takes the session from the login operation itself rather than from the
                    // session manager.
                    userSession = loginOperation.UserSession;
                }
            }

            // Validation runs inside the lock on both the online and the offline path.
            var validationResult = await _jobValidator.ValidateJob(job, releaseConditions!, CancellationToken.None);

            PrintJobResponse response;

            // When interaction is needed, the provider's answer replaces the validation result
            // entirely.
            if (validationResult.InteractionNeeded)
            {
                response = await _jobInteractionProvider.ShowLocalJob(job);
            }
            else
            {
                // RejectReason must be set whenever no interaction is needed; a null value makes
                // .Value throw InvalidOperationException.
                response = new PrintJobResponse
                {
                    AccountReference = validationResult.AccountReference,
                    ProjectId = validationResult.ProjectId,
                    UserId = userSession?.User.Id,
                    UserName = userSession?.User.Username,
                    RejectReason = validationResult.RejectReason!.Value
                };
            }

            // The account reference is stored against the job only for an accepted job with a
            // session, so offline anonymous jobs update nothing.
            if (response.RejectReason == RejectReason.Ok)
            {
                if (userSession != null && response.AccountReference != null)
                    userSession.AccountsRepository.Update(job, response.AccountReference);
            }

            return response;
        }
    }
}
