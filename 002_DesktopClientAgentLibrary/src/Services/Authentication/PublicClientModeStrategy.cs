/*
 * Login strategy for public client mode, where no user login survives a restart. Initialization
 * invalidates user tokens, and reconnecting does nothing. Logout deletes every job in the
 * session's repository, logging the count if any were removed, then runs the base logout. Each
 * session is resolved in its own Autofac child scope holding the user. That scope is disposed when
 * the session ends or when creation fails.
 */
using Autofac;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.UI;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.Security.OAuth2;
using Microsoft.Extensions.Logging;
using Sellerex.Options;

namespace DesktopClient.Agent.Library.Services.Authentication;

internal class PublicClientModeStrategy : AuthenticationStrategy
{
    private readonly ILifetimeScope _lifetimeScope;

    /// <summary>
    /// Same scopes as private mode, but without offline.access.
    /// </summary>
    protected override string Scope { get; } = "jobs queues jobs.process credit users settings.drivers.manage";

    public PublicClientModeStrategy(ILogger<PublicClientModeStrategy> logger, ITokenManager<RestClientApiV3PrintServer> tokenManager, 
        RestClientApiV3PrintServer restClientApi, ILifetimeScope lifetimeScope, OptionsMonitorExtended<AuthenticationOptions> authenticationOptions,
        ILoginProvider loginProvider, IwaAuthenticationProvider iwaAuthenticationProvider) :
        base(logger, tokenManager, restClientApi, iwaAuthenticationProvider, loginProvider, authenticationOptions)
    {
        _lifetimeScope = lifetimeScope;
    }

    public override Task OnInitializingAsync()
    {
        // Invalidating tokens forces user to login, no reauthentication is attempted
        return TokenManager.InvalidateTokensAsync(TokenType.User);
    }

    /// <summary>
    /// In this mode, reconnecting needs no session revalidation or silent login.
    /// </summary>
    public override Task OnConnectingAsync()
    {
        return Task.CompletedTask;
    }

    public override async Task LogoutAsync()
    {
        var userSession = UserSession;
        if (userSession != null)
        {
            // Jobs are deleted while the session still exists, that is, before the base logout
            // runs.
            var removedJobs = await userSession.JobRepository.DeleteAll();
            if (removedJobs != 0)
            {
                _logger.LogWarning("Jobs discared on user logout. | RemovedJobs={RemovedJobs}", removedJobs);
            }
        }

        await base.LogoutAsync();
    }

    protected override async Task<UserSession> CreateUserSessionAsync(User user, LoginMethods loggedBy)
    {
        var userSessionScope = _lifetimeScope.BeginLifetimeScope(builder =>
        {
            builder.RegisterInstance(user);
        });

        try
        {
            var userSession = userSessionScope.Resolve<PublicUserSession>(TypedParameter.From(loggedBy));
            await userSession.InitializeAsync();

            userSession.SessionEnded += (o, e) =>
            {
                userSessionScope.Dispose();
            };

            return userSession;
        }
        catch (Exception)
        {
            // The scope is disposed on failure, and the exception is rethrown so the caller sees
            // the failed login.
            userSessionScope?.Dispose();
            throw;
        }
    }
}
