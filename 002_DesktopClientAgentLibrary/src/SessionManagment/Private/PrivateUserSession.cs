/*
 * Private-mode user session whose permissions depend on the user's manage-settings right. Each
 * property change on the user profile is written straight to storage, and on disposal the stored
 * profile is cleared.
 */
using System.ComponentModel;
using DesktopClient.Agent.Library.SessionManagment.Repository;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.Security.OAuth2;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Library.SessionManagment.Private
{
    public class PrivateUserSession : UserSession
    {
        private bool disposedValue;

        public override UserActionsPermissions AllowedUserActions
        {
            get
            {
                // Users without manage-settings rights may only update printers; all other actions
                // are withheld.
                if (!User.HasManageSettingsRights)
                {
                    // Restrict other actions.
                    return UserActionsPermissions.UpdatePrinters;
                }

                return UserActionsPermissions.All;
            }
        }

        public PrivateUserSession(
            ILogger<PrivateUserSession> logger,
            User user,
            RestClientApiV3PrintServer restClientApiV3PrintServer,
            IUserJobsRepository jobsRepository,
            IUserQueuesRepository userQueueRepository,
            IUserAccountsRepository userAccountRepository,
            IUserProjectsRepository projectsRepository,
            IUserPrintersRepository userPrintersRepository,
            IOptionsSnapshot<UserSessionOptions> options,
            ITokenManager<RestClientApiV3PrintServer> tokenManager,
            UserProfileStorage profileStorage,
            LoginMethods loggedBy)
            : base(logger, user, tokenManager, restClientApiV3PrintServer, jobsRepository, userQueueRepository, userAccountRepository, projectsRepository, userPrintersRepository, profileStorage, options, loggedBy)
        {
            // The handler is attached to the profile object present at construction. It persists
            // on each property change, so the stored profile never lags the in-memory one.
            ProfileStorage.Value.PropertyChanged += OnProfileStoragePropertyChanged;
        }

        private void OnProfileStoragePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only to persist the profile.
            ProfileStorage.Persist();
        }

        /// <summary>
        /// The stored user profile is cleared only on the first explicit Dispose call; the base
        /// class is called on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    ProfileStorage.Clear();
                }

                disposedValue = true;
            }

            base.Dispose(disposing);
        }
    }
}
