/*
 * Keeps the private profile in secure JSON storage under the key "PrivateProfile". Every setter
 * persists immediately, so changes survive a restart.
 */
using DesktopClient.Shared.Models;
using Microsoft.Extensions.Logging;
using Sellerex.Storage;

namespace DesktopClient.Agent.Library.SessionManagment.Private
{
    internal class PrivateProfileStorage : ScopedSecureStorage<PrivateProfile>, IPrivateProfileStorage
    {
        public PrivateProfileStorage(ILogger<PrivateProfileStorage> logger, SecureJsonStorage secureStorage)
            : base(logger, secureStorage, "PrivateProfile", new PrivateProfile())
        {
            // Guarantees Value is non-null even if the base leaves it unset after loading.
            Value ??= new PrivateProfile();
        }

        /// <summary>
        /// UserAlreadyAskedForLogin is kept, so clearing never brings back the first-run login
        /// prompt.
        /// </summary>
        public void ClearProfile()
        {
            Value.UserName = null;
            Value.UserLoggedIn = false;
            Value.UsedLoginMethod = null;

            Persist();
        }

        public void SetUserAlreadyAskedForLogin()
        {
            Value.UserAlreadyAskedForLogin = true;
            Persist();
        }

        public void UpdateLoggedUser(string username, LoginMethods loginMethod)
        {
            Value.UserName = username;
            Value.UserLoggedIn = true;
            Value.UsedLoginMethod = loginMethod;
            Persist();
        }

        public bool LoggedWithSilentAuthentication()
        {
            // True only when the stored method is exactly SilentAuthentication. It is false when
            // no method is stored.
            return Value.UsedLoginMethod is (LoginMethods.SilentAuthentication);
        }

        public bool IsUserLoggedIn()
        {
            return Value.UserLoggedIn;
        }

        public LoginMethods? GetLoginMethod()
        {
            return Value.UsedLoginMethod;
        }

        public bool UserAlreadyAskedForLogin()
        {
            return Value.UserAlreadyAskedForLogin;
        }
    }
}
