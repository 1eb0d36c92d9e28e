/*
 * Holds one logged-in user's state and the repositories for that user's jobs, accounts, projects,
 * queues and printers. InitializeAsync is meant to run after construction. It can warm the
 * account, project and price-list data in parallel, then reads the user's rights from the user
 * token's scope and loads jobs. Finally it hooks job refreshes so that accounts and projects
 * reload along with them. RefreshUserAsync reloads the user from the server in place. Dispose
 * unhooks that handler and raises SessionEnded once, and subclasses decide which user actions are
 * allowed.
 */
using DesktopClient.Agent.Library.SessionManagment.Repository;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Exceptions;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.Authentication;
using DesktopClient.Shared.Security;
using DesktopClient.Shared.Security.OAuth2;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Sellerex.Async;

namespace DesktopClient.Agent.Library.SessionManagment;

public abstract class UserSession : IDisposable
{
    private readonly ILogger _logger;
    
    private readonly RestClientApiV3PrintServer _restApiPrintServer;
    private readonly UserSessionOptions _options;
    protected readonly ITokenManager _tokenManager;
    protected User _user;
    /// <summary>
    /// Set by the first Dispose, so later calls neither unhook again nor raise SessionEnded a
    /// second time.
    /// </summary>
    private bool disposedValue;

    public event EventHandler SessionEnded;

    public User User
    {
        get { return _user; }
    }

    public IUserJobsRepository JobRepository { get; }
    public IUserAccountsRepository AccountsRepository { get; }
    public IUserProjectsRepository ProjectsRepository { get; }
    public IUserQueuesRepository QueueRepository { get; }
    public IUserPrintersRepository PrintersRepository { get; }
    public UserProfileStorage ProfileStorage { get; }
    public bool LoggedByIwa { get; set;  }
    public bool AreOptionsVisible { get; set; }
    public abstract UserActionsPermissions AllowedUserActions { get; }

    protected UserSession(
        ILogger<UserSession> logger,
        User user,
        ITokenManager tokenManager,
        RestClientApiV3PrintServer restApiPrintServer,
        IUserJobsRepository jobsRepository,
        IUserQueuesRepository userQueueRepository,
        IUserAccountsRepository userAccountRepository,
        IUserProjectsRepository projectsRepository,
        IUserPrintersRepository printersRepository,
        UserProfileStorage profileStorage,
        IOptionsSnapshot<UserSessionOptions> options,
        LoginMethods loggedBy
        )
    {
        _logger = logger;
        _user = user;
        _tokenManager = tokenManager;
        _restApiPrintServer = restApiPrintServer;
        _options = options.Value;

        JobRepository = jobsRepository;
        QueueRepository = userQueueRepository;
        AccountsRepository = userAccountRepository;
        ProjectsRepository = projectsRepository;
        PrintersRepository = printersRepository;
        ProfileStorage = profileStorage;

        // True only for Windows integrated authentication; every other login method gives false.
        LoggedByIwa = loggedBy == LoginMethods.WindowsIntegratedAuthentication;
    }

    public virtual async Task InitializeAsync(CancellationToken ct = default)
    {
        if (_options.CacheAccountsAndProjects)
        {
            // The three loads run concurrently; if any one fails, WhenAll rethrows and
            // initialization stops before rights and jobs are read.
            await Task.WhenAll(AccountsRepository.UpdateAsync(ct), ProjectsRepository.UpdateAsync(ct), UpdatePriceListAsync(ct)).ConfigureAwait(false);
        }

        // Rights come from the user token's scope, not from the User object the server returned.
        this.User.Rights = await GetUserRightsAsync(ct).ConfigureAwait(false);

        await JobRepository.RefreshJobs(ct).ConfigureAwait(false);

        // Hooked last, so an exception in any earlier step leaves no handler attached.
        JobRepository.JobsRefreshing += OnJobsRefreshing;
    }

    private async Task<Rights> GetUserRightsAsync(CancellationToken ct)
    {
        var token = await GetUserTokenAsync(ct).ConfigureAwait(false);

        return ScopeRightsParser.Parse(token.Scope);
    }


    public async Task<OAuth2Token> GetUserTokenAsync(CancellationToken ct = default)
    {
        return await _tokenManager.GetTokenAsync(_restApiPrintServer.ServerAddress, TokenType.User, ct).ConfigureAwait(false);
    }

    private async Task OnJobsRefreshing(object sender, EventArgs e)//Updates the accounts and the projects
    {
        try
        {
            // Both updates run without a cancellation token, and any failure is logged here
            // instead of reaching whoever raised the event.
            await Task.WhenAll(AccountsRepository.UpdateAsync(), ProjectsRepository.UpdateAsync()).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Refreshing user accounts failed. | Error={Message}", ex.Message);
        }
    }

    public async Task RefreshUserAsync(CancellationToken ct)
    {
        var user = await _restApiPrintServer.GetLoggedUser(ct).ConfigureAwait(false);
        // A null user becomes InvalidUserException before rights or jobs are touched.
        if (user == null) throw new InvalidUserException();

        var rights = await GetUserRightsAsync(ct).ConfigureAwait(false);

		// Updates the existing User instance in place, so every holder of that reference sees the
		// new values.
		User.Update(user.Id, user.Username, user.Fullname, user.Policies, rights);

        await JobRepository.RefreshJobs(ct).ConfigureAwait(false);
    }

    internal async Task UpdatePriceListAsync(CancellationToken ct)
    {
        try
        {
            User.PriceList = await _restApiPrintServer.GetPriceList(User.Id, ct: ct).ConfigureAwait(false);
        }
        catch (HttpRequestExtendedException ex) when (ex.StatusCode == HttpStatusCode.UnprocessableEntity)
        {
            // A 422 status is only logged as a warning and leaves PriceList unchanged; any other
            // failure propagates to the caller.
            _logger.LogWarning("There are no printers using the no terminal profile.");
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                JobRepository.JobsRefreshing -= OnJobsRefreshing;

                // Notify we are logging out
                SessionEnded?.Invoke(this, EventArgs.Empty);
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
