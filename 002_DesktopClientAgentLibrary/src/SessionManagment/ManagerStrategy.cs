/*
 * Base for session managers that turn an authentication result into a UserSession and tear it down
 * again. LoginAsync stores the user token first. LoginUserAsync then asks the subclass to build
 * the session, publishes it through the lock-guarded UserSession property and raises UserLogged.
 * If either step throws, user tokens are invalidated and the exception is rethrown. LogoutAsync
 * clears the property, disposes the old session, invalidates tokens and raises UserLogout.
 * Subclasses supply session creation and the reconnect and initialize hooks, and may ask for the
 * token to be persisted.
 */
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.Security.OAuth2;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using Sellerex.Options;

namespace DesktopClient.Agent.Library.SessionManagment;

public abstract class ManagerStrategy
{
    /// <summary>
    /// Guards only reads and writes of the session reference, not the whole login or logout
    /// sequence.
    /// </summary>
    private readonly object _lock = new();

    private UserSession _userSession;
    public UserSession UserSession
    {
        get { lock (_lock) { return _userSession; } }
        protected set { lock (_lock) { _userSession = value; } }
    }

    public event EventHandler<UserSession> UserLogged;
    public event EventHandler UserLogout;

    protected ILogger Logger { get; }
    protected ITokenManager TokenManager { get; }
    protected RestClientApiV3PrintServer RestClientApiV3PrintServer { get; }
    protected readonly OptionsMonitorExtended<AuthenticationOptions> AuthenticationOptions;

    protected ManagerStrategy(
        ILogger logger,
        ITokenManager<RestClientApiV3PrintServer> tokenManager,
        RestClientApiV3PrintServer restClientApiV3PrintServer,
        OptionsMonitorExtended<AuthenticationOptions> authenticationOptions)
    {
        Logger = logger;
        TokenManager = tokenManager;
        AuthenticationOptions = authenticationOptions;
        RestClientApiV3PrintServer = restClientApiV3PrintServer;
    }

    public async Task LoginAsync(AuthenticationResult authResult, CancellationToken ct = default)
    {
        try
        {
            await TokenManager.StoreUserTokenAsync(authResult.ServerHost, authResult.UserToken, PersistUserToken(authResult), ct);
            await LoginUserAsync(authResult.User, authResult.AuthenticationMethod);
        }
        catch
        {
            // Runs whether storing the token or creating the session failed, so a failed login
            // leaves no user token behind.
            await TokenManager.InvalidateTokensAsync(TokenType.User, ct);
            throw;
        }
    }

    public virtual async Task LogoutAsync()
    {
        // Reading the property once gives one reference for the null check, the logged name and
        // disposal.
        var currentUserSession = UserSession;
        if (currentUserSession == null) return;

        var previousUserName = currentUserSession.User.Username;
        // Cleared before disposal, so readers of UserSession get null rather than a session being
        // torn down.
        UserSession = null;
        currentUserSession.Dispose();

        await TokenManager.InvalidateTokensAsync(TokenType.User);

        UserLogout?.Invoke(this, EventArgs.Empty);
        Logger.LogInformation("User logged out. | Username={Username}", previousUserName);
    }

    protected async Task LoginUserAsync(User user, LoginMethods loggedBy)
    {
        Logger.LogDebug("Creating a user session... | Username={Username}", user.Username);
        var userSession = await CreateUserSessionAsync(user, loggedBy);
        UserSession = userSession;

        UserLogged?.Invoke(this, userSession);
        Logger.LogInformation("User session created . | Username={Username}", user.Username);
    }

    /// <summary>
    /// Passed as the persist flag to StoreUserTokenAsync; the base class always answers false.
    /// </summary>
    protected virtual bool PersistUserToken(AuthenticationResult authResult)
    {
        return false;
    }

    public abstract Task OnReconnectingAsync();
    public abstract Task OnInitializingAsync();
    protected abstract Task<UserSession> CreateUserSessionAsync(User user, LoginMethods loggedBy);
}
