/*
 * Base for client-mode login strategies. Both public login entry points wrap a token request in a
 * delegate, then either perform a first login or, while a reauthentication prompt is open, replace
 * the existing session. After the token is obtained, the logged-in user is fetched from the REST
 * API and the subclass builds the UserSession, which is stored under a lock and announced through
 * UserLogged. Logout disposes the session, invalidates the access token and raises UserLogout.
 * Subclasses supply the scope sent with token requests, the session factory and the connecting and
 * initializing steps.
 */
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.UI;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models.Authentication;
using DesktopClient.Shared.RestApi.Models.Authentication.GrantType;
using DesktopClient.Shared.Security.OAuth2;
using Microsoft.Extensions.Logging;
using Sellerex.Options;

namespace DesktopClient.Agent.Library.Services.Authentication
{
    public abstract class AuthenticationStrategy
    {
        /// <summary>
        /// Guards single reads and writes of _userSession, not whole login or logout sequences.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// True only while TryToReauthenticateAsync awaits the provider; public login calls made in
        /// that window take the reauthentication path.
        /// </summary>
        private bool _reauthenticationInProgress;
        private UserSession? _userSession;

        protected readonly OptionsMonitorExtended<AuthenticationOptions> AuthenticationOptions;
        protected readonly ILogger _logger;
        protected readonly RestClientApiV3PrintServer _restClientApi;
        private readonly IwaAuthenticationProvider _iwaAuthenticationProvider;

        protected abstract string Scope { get; }

        public abstract Task OnConnectingAsync();
        public abstract Task OnInitializingAsync();

        public event EventHandler<UserSession>? UserLogged;
        public event EventHandler? UserLogout;

        public UserSession? UserSession
        {
            get
            {
                lock (_lock)
                {
                    return _userSession;
                }
            }

            protected set
            {
                lock (_lock)
                {
                    _userSession = value;
                }
            }
        }

        protected ITokenManager TokenManager { get; }

        protected AuthenticationStrategy(
            ILogger logger,
            ITokenManager<RestClientApiV3PrintServer> tokenManager,
            RestClientApiV3PrintServer restClientApi,
            IwaAuthenticationProvider iwaAuthenticationProvider,
            ILoginProvider loginProvider,
            OptionsMonitorExtended<AuthenticationOptions> authenticationOptions)
        {
            _logger = logger;
            TokenManager = tokenManager;
            _restClientApi = restClientApi;
            _iwaAuthenticationProvider = iwaAuthenticationProvider;

            LoginProvider = loginProvider;
            AuthenticationOptions = authenticationOptions;
        }

        protected Task<bool> TryToAutoLogViaIwaAsync()
        {
            // IWA is attempted only when the Iwa flag is set in the current options; otherwise the
            // result is false without calling the provider.
            if (!AuthenticationOptions.CurrentValue.LoginMethods.HasFlag(LoginMethods.Iwa))
            {
                return Task.FromResult(false);
            }

            return _iwaAuthenticationProvider.TryToLogSilentlyAsync();
        }

        protected async Task<bool> TryToReauthenticateAsync()
        {
            _reauthenticationInProgress = true;

            try
            {
                // Returns true when the provider returns a non-null result; the finally block
                // clears the flag even if the provider call throws.
                return await LoginProvider.RequestUserToLoginAsync(reauthentication: true).ConfigureAwait(false) is not null;
            }
            finally
            {
                _reauthenticationInProgress = false;
            }
        }

        protected ILoginProvider LoginProvider;

        public Task LoginAsync(LoginInfo loginInfo, CancellationToken ct = default)
        {
            // The delegate defers the token request so that the chosen path decides when it runs;
            // Scope comes from the subclass.
            Func<Task<OAuth2Token>> func = () =>
            {
                return TokenManager.RequestUserTokenAsync(new LoginInfoGrantType { LoginInfo = loginInfo, Scope = Scope }, ct);
            };

            // While a reauthentication prompt is pending, a credential login replaces the current
            // session instead of being rejected as a second login.
            if (!_reauthenticationInProgress)
            {
                return LoginAsync(func, LoginMethods.EmailPassword, ct);
            }
            else
            {
                return ReauthenticateUserAsync(func, LoginMethods.EmailPassword, ct);
            }
        }

        public Task LoginWithAuthorizationCodeAsync(AuthorizationCodeParams authorizationCodeParams, CancellationToken ct = default)
        {
            Func<Task<OAuth2Token>> func = () =>
            {
                return TokenManager.RequestUserTokenAsync(new AuthorizationCode { Scope = Scope, Code = authorizationCodeParams.AuthorizationCode, RedirectUri = authorizationCodeParams.RedirectUri }, ct);
            };

            if (!_reauthenticationInProgress)
            {
                return LoginAsync(func, authorizationCodeParams.LoginMethod, ct);
            }
            else
            {
                return ReauthenticateUserAsync(func, authorizationCodeParams.LoginMethod, ct);
            }
        }

        /// <summary>
        /// Takes Func&lt;Task&gt; so either token delegate fits; the token value itself is not used
        /// here.
        /// </summary>
        private async Task LoginAsync(Func<Task> authFunc, LoginMethods loggedBy, CancellationToken ct = default)
        {
            // A second login while a session exists is refused, so LogoutAsync must run first.
            if (UserSession is not null)
            {
                var message = "There is already logged a user.";
                _logger.LogError("Login failed. | Error={Message}", message);
                throw new InvalidOperationException(message);
            }

            try
            {
                await authFunc();

                var user = await _restClientApi.GetLoggedUser(ct);

                await LoginUserAsync(user, loggedBy);
            }
            catch (Exception ex)
            {
                // Any failure drops the access token, so a token obtained before a failed user
                // lookup or session creation is not kept. CancellationToken.None keeps this
                // cleanup from being cancelled along with ct.
                await TokenManager.InvalidateTokensAsync(TokenType.Access, CancellationToken.None);
                _logger.LogWarning(ex, "Login failed. | Error={Message}", ex.Message);

                throw;
            }
        }

        private async Task ReauthenticateUserAsync(Func<Task> authenticateFunc, LoginMethods loggedBy, CancellationToken ct = default)
        {
            try
            {
                // The old session is disposed only after the new token is obtained, so a failed
                // token request leaves the existing session in place.
                await authenticateFunc().ConfigureAwait(false);

                UserSession?.Dispose();
                UserSession = null;

                var user = await _restClientApi.GetLoggedUser(ct);
                await LoginUserAsync(user, loggedBy);

                _logger.LogInformation("User reauthenticated. | LoginMethod={LoginMethod} | User={Username}", loggedBy, user.Username);
            }
            catch (Exception ex)
            {
                // Unlike a first login, tokens are not invalidated here; if the failure comes
                // after the old session was cleared, UserSession stays null.
                _logger.LogError("User couldn't be reauthenticated. | Error={Message}", ex.Message);

                throw;
            }
        }

        public virtual async Task LogoutAsync()
        {
            // Read once into a local so that the null check and the disposal act on the same
            // instance.
            var userSession = UserSession;
            // With no session this returns at once: no token invalidation and no UserLogout event.
            if (userSession is null)
            {
                return;
            }

            var username = userSession.User.Username;
            userSession.Dispose();
            UserSession = null;

            await TokenManager.InvalidateTokensAsync(TokenType.Access);

            // Raised after the token is invalidated; AuthenticationService relies on this event to
            // move to LoggedOut.
            UserLogout?.Invoke(this, EventArgs.Empty);

            _logger.LogInformation("User logged out. | Username={Username}", username);
        }

        protected async Task LoginUserAsync(User user, LoginMethods loggedBy)
        {
            _logger.LogDebug("Creating a user session... | Username={Username}", user.Username);
            var userSession = await CreateUserSessionAsync(user, loggedBy);

            // Stored before UserLogged is raised, so handlers already see the new session through
            // UserSession.
            UserSession = userSession;
            UserLogged?.Invoke(this, userSession);

            _logger.LogInformation("User session created . | Username={Username}", user.Username);
        }

        protected abstract Task<UserSession> CreateUserSessionAsync(User user, LoginMethods loggedBy);
    }
}
