/*
 * Customizes session management for public clients. User tokens are invalidated when the client
 * starts, and reconnecting does nothing extra. On logout, every job the session still holds is
 * deleted before the base logout runs. Each user session lives in its own child lifetime scope
 * with the logged-in User registered in it. This way PublicUserSession and its per-session
 * dependencies, such as AutoLogouter, are resolved fresh for that user. The scope is disposed when
 * the session ends, or immediately if creating or initializing the session fails.
 */
using Autofac;
using DesktopClient.Agent.Library.SessionManagment.Public;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.Security.OAuth2;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Sellerex.Options;
using DesktopClient.Agent.Library.Providers.Authentication;

namespace DesktopClient.Agent.Library.SessionManagment.Public
{
    /// <summary>
    /// Public client mode behaviour.
    /// </summary>
    /// <remarks>
    /// Public clients are limited to access an especial set of capabilities or actions. <br/>
    /// This behaviour invalidates the server tokens on initialization.
    /// </remarks>
    /// <seealso cref="ManagerStrategy" />
    internal class PublicClientModeStrategy : ManagerStrategy
    {
        private readonly ILifetimeScope _lifetimeScope;

        public PublicClientModeStrategy(
            ILogger<PublicClientModeStrategy> logger,
            ITokenManager<RestClientApiV3PrintServer> tokenManager,
            RestClientApiV3PrintServer restClientApiV3PrintServer,
            OptionsMonitorExtended<AuthenticationOptions> authenticationOptions,
            ILifetimeScope lifetimeScope
        ) : base(logger, tokenManager, restClientApiV3PrintServer, authenticationOptions)
        {
            _lifetimeScope = lifetimeScope;
        }

        public override Task OnInitializingAsync()
        {
            return TokenManager.InvalidateTokensAsync(TokenType.User);
        }

        public override Task OnReconnectingAsync()
        {
            return Task.CompletedTask;
        }

        public override async Task LogoutAsync()
        {
            if (UserSession != null)
            {
                // Jobs are removed before the base logout, while UserSession still references the
                // session. A nonzero count only produces a warning and never blocks logout.
                var removedJobs = await UserSession.JobRepository.DeleteAll();

                if (removedJobs != 0)
                {
                    Logger.LogWarning("Jobs discared on user logout. | RemovedJobs={RemovedJobs}", removedJobs);
                }
            }

            await base.LogoutAsync();
        }

        protected override async Task<UserSession> CreateUserSessionAsync(User user, LoginMethods loggedBy)
        {
            var userSessionScope = _lifetimeScope.BeginLifetimeScope(builder =>
            {
                // Registering the user here lets everything resolved from this scope receive this
                // specific User.
                builder.RegisterInstance(user);
            });

            try
            {
                var userSession = userSessionScope.Resolve<PublicUserSession>(TypedParameter.From(loggedBy));
                await userSession.InitializeAsync();
                // The handler is attached only after initialization succeeds. Failures before that
                // point are handled by the catch block, so the scope is disposed exactly once on
                // either path.
                userSession.SessionEnded += (o, e) =>
                {
                    userSessionScope.Dispose();
                };
                return userSession;
            }
            catch
            {
                userSessionScope.Dispose();
                throw;
            }
        }
    }
}
