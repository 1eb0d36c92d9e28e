/*
 * A user session for public clients that narrows the allowed actions and attaches an AutoLogouter
 * to the session's lifetime. Initialization runs the base session setup first and only then starts
 * the AutoLogouter. If the base setup throws, the logout timer and its event subscriptions are
 * never started.
 */
using DesktopClient.Agent.Library.SessionManagment.Repository;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.Security.OAuth2;
using Microsoft.Extensions.Options;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.SessionManagment.Public
{
    public class PublicUserSession : UserSession
    {
        private readonly AutoLogouter _autoLogouter;

        public override UserActionsPermissions AllowedUserActions
        {
            get
            {
                // Users without manage-settings rights get no actions at all. Users with those
                // rights get exactly configuration refresh and printer updates, nothing more.
                if (!User.HasManageSettingsRights)
                    return UserActionsPermissions.None;

                return UserActionsPermissions.RefreshClientConfiguration |
                    UserActionsPermissions.UpdatePrinters;
            }
        }

        public PublicUserSession(
            ILogger<PublicUserSession> logger,
            User user,
            RestClientApiV3PrintServer restClientApiV3PrintServer,
            IUserJobsRepository jobsRepository,
            IUserQueuesRepository userQueueRepository,
            IUserAccountsRepository userAccountRepository,
            IUserProjectsRepository projectsRepository,
            IUserPrintersRepository userPrintersRepository,
            IOptionsSnapshot<UserSessionOptions> options,
            AutoLogouter autoLogouter,
            ITokenManager<RestClientApiV3PrintServer> tokenManager,
            UserProfileStorage profileStorage,
            LoginMethods loggedBy
        ) : base(
            logger,
            user,
            tokenManager,
            restClientApiV3PrintServer,
            jobsRepository,
            userQueueRepository,
            userAccountRepository,
            projectsRepository,
            userPrintersRepository,
            profileStorage,
            options,
            loggedBy
        )
        {
            _autoLogouter = autoLogouter;
        }

        /// <summary>
        /// Init an user session for public clients.
        /// </summary>
        public override async Task InitializeAsync(CancellationToken ct = default)
        {
            await base.InitializeAsync(ct).ConfigureAwait(false);
            // This runs after the base setup so the AutoLogouter's job fetch and queue lookup
            // happen on an already initialized session.
            await _autoLogouter.InitializeAsync().ConfigureAwait(false);
        }
    }
}
