/*
 * Drives login in private client mode. At initialization it first tries to restore a persisted
 * session, then tries a silent IWA login, and otherwise asks the user to log in once. Login state
 * is kept in the private profile storage and persisted after each change. After initialization,
 * refresh-token invalidation and changed authentication options trigger re-validation. Reconnects
 * and invalid tokens share a path that suspends both listeners while it runs. Each user session
 * lives in its own Autofac child scope, which is disposed when the session ends.
 */
using Autofac;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.UI;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.Security.OAuth2;
using Microsoft.Extensions.Logging;
using Nito.Disposables;
using Sellerex.Options;
using Sellerex.Storage;

namespace DesktopClient.Agent.Library.Services.Authentication;

internal sealed class PrivateClientModeStrategy : AuthenticationStrategy, IDisposable
{
    private readonly ILifetimeScope _lifetimeScope;
    private readonly IPrivateProfileStorage _privateProfileStorage;
    private IDisposable? _optionsChanged;

    /// <summary>
    /// Requested scopes; unlike public mode, this list includes offline.access.
    /// </summary>
    protected override string Scope { get; } =
        "jobs queues jobs.process credit users settings.drivers.manage offline.access";

    public PrivateClientModeStrategy(
        ILogger<PrivateClientModeStrategy> logger,
        OptionsMonitorExtended<AuthenticationOptions> authenticationOptions,
        ILifetimeScope lifetimeScope,
        ITokenManager<RestClientApiV3PrintServer> tokenManager,
        RestClientApiV3PrintServer restClientApi,
        IwaAuthenticationProvider iwaAuthenticationProvider,
        ILoginProvider loginProvider,
        IPrivateProfileStorage privateProfileStorage)
        : base(logger, tokenManager, restClientApi, iwaAuthenticationProvider, loginProvider,
            authenticationOptions)
    {
        _lifetimeScope = lifetimeScope;
        _privateProfileStorage = privateProfileStorage;

        // Guarantees a profile instance exists, so later members dereference Value without null
        // checks.
        _privateProfileStorage.Value = _privateProfileStorage.Value ?? new PrivateProfile();
    }

    /// <summary>
    /// The profile is cleared and persisted before the base logout runs.
    /// </summary>
    public override async Task LogoutAsync()
    {
        ClearProfile();
        await base.LogoutAsync();
    }

    private void ClearProfile()
    {
        _privateProfileStorage.Value.UsedLoginMethod = null;
        _privateProfileStorage.Value.UserLoggedIn = false;
        _privateProfileStorage.Value.UserName = null;
        _privateProfileStorage.Persist();
    }

    private void OnUserRefreshTokenInvalid(object? sender, EventArgs e)
    {
        _logger.LogWarning("A user refresh token got invalidated. Starting reauthentication process...");
        // Revalidation runs on the thread pool, so the event raiser does not wait for it.
        Task.Run(HandleReconnectOrTokenExpiryAsync).ConfigureAwait(false);
    }

    /// <summary>
    /// Detaches both listeners so handlers cannot re-enter revalidation while it runs. The returned
    /// disposable reattaches them, creating a new options subscription.
    /// </summary>
    private AnonymousDisposable TemporaryDisableListenEvents()
    {
        TokenManager.UserRefreshTokenInvalid -= OnUserRefreshTokenInvalid;
        _optionsChanged?.Dispose();
        return new AnonymousDisposable(() =>
        {
            TokenManager.UserRefreshTokenInvalid += OnUserRefreshTokenInvalid;
            _optionsChanged = AuthenticationOptions.OnChange(OnOptionsChanged);
        });
    }

    /// <summary>
    /// Listeners are attached only after session initialization has finished, so nothing during
    /// startup triggers them.
    /// </summary>
    public override async Task OnInitializingAsync()
    {
        await InitializeUserSessionAsync()
            .ConfigureAwait(false);

        TokenManager.UserRefreshTokenInvalid += OnUserRefreshTokenInvalid;
        _optionsChanged = AuthenticationOptions.OnChange(OnOptionsChanged);
    }

    private async Task InitializeUserSessionAsync()
    {
        // Attempt to restore logged user
        var restoreUserSession = _privateProfileStorage.Value.UserLoggedIn;
        if (restoreUserSession)
        {
            restoreUserSession = await TryToRestoreLoggedUserAsync()
                .ConfigureAwait(false);
        }

        if (restoreUserSession)
            return; // User session restored

        var loggedSilentlyViaIwa = await TryToAutoLogViaIwaAsync()
            .ConfigureAwait(false);

        // The prompt happens once per profile: the flag is persisted after the prompt returns, and
        // ClearProfile does not reset it.
        if (loggedSilentlyViaIwa == false && !_privateProfileStorage.Value.UserAlreadyAskedForLogin)
        {
            await LoginProvider
                .RequestUserToLoginAsync(false)
                .ConfigureAwait(false);

            _privateProfileStorage.Value.UserAlreadyAskedForLogin = true;
            _privateProfileStorage.Persist();
        }
    }

    /// <summary>
    /// Declared async void as an options callback; the try/catch keeps exceptions from escaping it.
    /// If the stored method is no longer allowed, the validation has already logged out and cleared
    /// the profile. The user is then asked to log in again, this time passing true.
    /// </summary>
    private async void OnOptionsChanged(AuthenticationOptions options)
    {
        try
        {
            if (_privateProfileStorage.Value.UsedLoginMethod != null)
            {
                var valid = await ValidateUserLoginMethodAsync(_privateProfileStorage.Value.UsedLoginMethod.Value,
                        options.LoginMethods)
                    .ConfigureAwait(false);

                if (valid == false)
                {
                    await LoginProvider.RequestUserToLoginAsync(true).ConfigureAwait(false);
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Validation of the login method after an options change failed.");
        }
    }

    public override Task OnConnectingAsync()
    {
        return HandleReconnectOrTokenExpiryAsync();
    }

    /// <summary>
    /// With a live session, the session is revalidated; without one, only a silent IWA login is
    /// tried. The using keeps both listeners detached until this finishes.
    /// </summary>
    private async Task HandleReconnectOrTokenExpiryAsync()
    {
        using var disabledEvents = TemporaryDisableListenEvents();
        var userSession = UserSession;
        if (userSession != null)
        {
            await ValidateUserSessionAsync(userSession)
                .ConfigureAwait(false);
        }
        else
        {
            await TryToAutoLogViaIwaAsync()
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// A failed refresh shows up as false because ExecuteAsync swallows the exception. That leads
    /// to reauthentication, and the user is logged out only if that also fails.
    /// </summary>
    private async Task ValidateUserSessionAsync(UserSession userSession)
    {
        var success = await ExecuteAsync(async () =>
            {
                await userSession.RefreshUserAsync();
                return true;
            })
            .ConfigureAwait(false);

        if (success)
            return;

        var reauthenticated = await TryToReauthenticateAsync()
            .ConfigureAwait(false);

        if (reauthenticated == false)
        {
            await LogoutAsync().ConfigureAwait(false);
            _logger.LogWarning("User reauthentication failed. User logged out.");
        }
    }

    /// <summary>
    /// Precondition: UsedLoginMethod is set whenever UserLoggedIn is true, as asserted by NotNull.
    /// The order is: check the method is still allowed, try silent IWA, then either drop IWA tokens
    /// or fetch the user with the stored tokens. Reauthentication is the last resort.
    /// </summary>
    private async Task<bool> TryToRestoreLoggedUserAsync()
    {
        User? user = null;
        var usedLoginMethod = _privateProfileStorage.Value.UsedLoginMethod.NotNull();
        var valid =
            await ValidateUserLoginMethodAsync(usedLoginMethod, AuthenticationOptions.CurrentValue.LoginMethods)
                .ConfigureAwait(false);

        if (valid == false)
            return false;

        var loggedSilentlyViaIwa = await TryToAutoLogViaIwaAsync().ConfigureAwait(false);
        if (loggedSilentlyViaIwa)
            return true;

        if (_privateProfileStorage.Value.UsedLoginMethod == LoginMethods.Iwa)
        {
            _logger.LogWarning("Restoring user session with integrated windows authentication failed. User tokens invalidated.");
            await TokenManager.InvalidateTokensAsync(TokenType.User);
            // The whole profile storage is cleared, so the user stays null here and flow continues
            // to reauthentication.
            _privateProfileStorage.Clear();
        }
        else
        {
            user = await ExecuteAsync(() => _restClientApi.GetLoggedUser())
                .ConfigureAwait(false);
        }

        if (user != null)
        {
            await LoginUserAsync(user, _privateProfileStorage.Value.UsedLoginMethod.NotNull())
                .ConfigureAwait(false);
            return true;
        }

        var reauthenticated = await TryToReauthenticateAsync()
            .ConfigureAwait(false);

        // Resetting the flag means the next start skips session restoration and goes straight to
        // IWA or the prompt.
        if (reauthenticated == false)
        {
            _privateProfileStorage.Value.UserLoggedIn = false;
            _privateProfileStorage.Persist();
        }

        return reauthenticated;
    }

    /// <summary>
    /// LoginMethods is used as flags: HasFlag is true when every bit of the used method is present
    /// in the allowed set. For example, Iwa passes while the allowed set includes the Iwa bit. On
    /// rejection, a logout happens if a session exists; otherwise only the user tokens are
    /// invalidated. Either way, the profile is cleared.
    /// </summary>
    private async Task<bool> ValidateUserLoginMethodAsync(LoginMethods usedLoginMethod,
        LoginMethods allowedLoginMethods)
    {
        if (allowedLoginMethods.HasFlag(usedLoginMethod))
            return true;

        if (UserSession == null)
        {
            await TokenManager.InvalidateTokensAsync(TokenType.User).ConfigureAwait(false);
        }
        else
        {
            await LogoutAsync().ConfigureAwait(false);
        }

        ClearProfile();

        _logger.LogWarning("Login methods have been updated. The method used by the current user is no " +
                           "longer permitted, user logged out. | UsedLoginMethod={UsedLoginMethod} | " +
                           "AllowedLoginMethods={AllowedUsedLoginMethods}",
            usedLoginMethod, allowedLoginMethods);

        return false;
    }

    /// <summary>
    /// Swallows any exception and returns default: false for bool, null for a reference type.
    /// Callers read that as failure.
    /// </summary>
    private async Task<T?> ExecuteAsync<T>(Func<Task<T>> function)
    {
        try
        {
            return await function().ConfigureAwait(false);
        }
        catch
        {
            return default;
        }
    }

    /// <summary>
    /// The child scope registers the user so that resolving PrivateUserSession receives it, with
    /// the login method passed as a typed parameter. Profile fields are persisted only after
    /// session initialization succeeds. If anything fails, the scope is disposed and the exception
    /// is rethrown.
    /// </summary>
    protected override async Task<UserSession> CreateUserSessionAsync(User user, LoginMethods loggedBy)
    {
        var userSessionScope = _lifetimeScope.BeginLifetimeScope(builder =>
        {
            builder.RegisterInstance(user);
        });

        try
        {
            var userSession = userSessionScope.Resolve<PrivateUserSession>(TypedParameter.From(loggedBy));
            await userSession.InitializeAsync();

            userSession.SessionEnded += (o, e) =>
            {
                userSessionScope.Dispose();
            };

            _privateProfileStorage.Value.UserName = userSession.User.Username;
            _privateProfileStorage.Value.UserLoggedIn = true;
            _privateProfileStorage.Value.UsedLoginMethod = loggedBy;
            _privateProfileStorage.Persist();

            return userSession;
        }
        catch (Exception)
        {
            userSessionScope?.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Detaches both listeners attached during initialization.
    /// </summary>
    public void Dispose()
    {
        _optionsChanged?.Dispose();
        TokenManager.UserRefreshTokenInvalid -= OnUserRefreshTokenInvalid;
    }
}
