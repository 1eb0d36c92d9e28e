/*
 * Coordinates user login so that concurrent callers share one attempt: the first caller creates a
 * LoginContext and runs the login, and every caller waits on its FinishEvent and returns its
 * UserSession. A login first tries the silent authentication providers. If they yield nothing
 * usable, it falls back to the system-browser provider or to a login or OAuth2 window, depending
 * on the configured options. Interactive paths hand over the context and return, so the waiting
 * happens on FinishEvent. Reauthentication uses only the interactive path with its own context,
 * and returns the authentication result instead of a session.
 */
using Autofac;
using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Shared.Models;
using Microsoft.Extensions.Options;
using Nito.AsyncEx;

namespace DesktopClient.Agent.Library.Providers.UI;

internal sealed class LoginProvider : ILoginProvider
{
    private readonly IWindowsFactory _windowsFactory;
    /// <summary>
    /// The login in progress, or null; shared by concurrent callers and guarded by _lock.
    /// </summary>
    private LoginContext? _loginContext;
    private readonly IUiThreadProvider _uiThreadProvider;
    private readonly UserSessionManager _userSessionManager;
    private readonly ILifetimeScope _lifetimeScope;
    private readonly ISilentAuthenticationProviders _silentAuthenticationProviders;
    private readonly SignInWithSystemBrowserProvider _signInWithSystemBrowserProvider;
    private readonly object _lock = new();

    public LoginProvider(IUiThreadProvider uiThreadProvider, UserSessionManager userSessionManager, IWindowsFactory windowsFactory, ILifetimeScope lifetimeScope,
        ISilentAuthenticationProviders silentAuthenticationProviders, SignInWithSystemBrowserProvider signInWithSystemBrowserProvider)
    {
        _uiThreadProvider = uiThreadProvider;
        _userSessionManager = userSessionManager;
        _windowsFactory = windowsFactory;
        _lifetimeScope = lifetimeScope;
        _silentAuthenticationProviders = silentAuthenticationProviders;
        _signInWithSystemBrowserProvider = signInWithSystemBrowserProvider;
    }

    public async Task<UserSession?> RequestUserToLoginAsync(RequestOptions requestOptions, CancellationToken ct = default)
    {
        bool firstEntrant = false;
        LoginContext loginContext;
        lock (_lock)
        {
            // is there already ongoing login operation?
            if (_loginContext == null)
            {
                // The context carries the first caller's token, not the tokens of later callers.
                _loginContext = new LoginContext(new AsyncManualResetEvent(), ct);
                firstEntrant = true;
            }

            loginContext = _loginContext;
        }

        if (firstEntrant)
        {
            try
            {
                await ExecuteLoginAsync(requestOptions, loginContext).ConfigureAwait(false);
            }
            catch
            {
                // On failure the context is cleared and its event is set, so waiting callers wake
                // and return its session, and a new call can start a fresh login.
                lock (_lock)
                {
                    _loginContext = null;
                }

                loginContext.FinishEvent.Set();
                throw;
            }
        }

        // wait for login, or login cancellation
        try
        {
            // Cancelling this caller's token ends only its own wait; whatever session the context
            // holds, possibly null, is still returned.
            await loginContext.FinishEvent.WaitAsync(ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // do nothing
        }

        lock (_lock)
        {
            // Only the first entrant clears the shared context, after its own wait ends, which
            // lets the next call begin a new login.
            if (firstEntrant)
            {
                _loginContext = null;
            }
        }

        return loginContext.UserSession;
    }

    private async Task ExecuteLoginAsync(RequestOptions requestOptions, LoginContext loginContext)
    {
        using var scope = _lifetimeScope.BeginLifetimeScope();
        // A snapshot is resolved in a child scope, so the current login window settings are read
        // for each attempt.
        var loginOptions = scope.Resolve<IOptionsSnapshot<LoginWindowOptions>>().Value;

        // A successful silent login completes the context without showing any window.
        if (await TryToLogSilentlyAsync(loginContext).ConfigureAwait(false))
        {
            return;
        }

        await ExecuteInteractiveLoginAsync(requestOptions, loginContext, loginOptions);
    }

    private async Task ExecuteInteractiveLoginAsync(RequestOptions requestOptions, LoginContextBase loginContext, LoginWindowOptions loginOptions)
    {
        // The system browser is used only when it is configured and the Builtin login method is
        // not enabled; otherwise a window is shown.
        var isBuiltinLogin = loginOptions.AuthenticationOptions.LoginMethods.HasFlag(LoginMethods.Builtin);
        if (loginOptions.AuthenticationOptions.Browser == BrowserType.System && !isBuiltinLogin)
        {
            var options = new SignInWithSystemBrowserProviderOptions
            {
                WaitBeforeOpeningBrowser = requestOptions.WaitBeforeOpeningSystemBrowser
            };
            // The provider receives the context and the requested delay before the browser opens;
            // no window is created on this path.
            _signInWithSystemBrowserProvider.StartAuthentication(options, loginContext);
        }
        else
        {
            await CreateAndShowWindowAsync(loginContext, loginOptions);
        }
    }

    private async Task CreateAndShowWindowAsync(LoginContextBase loginContext, LoginWindowOptions loginOptions)
    {
        // Builtin in the flags selects the login window; otherwise the OAuth2 window is used.
        var window = loginOptions.AuthenticationOptions.LoginMethods.HasFlag(LoginMethods.Builtin)
            ? await _windowsFactory.CreateLoginWindow(loginContext)
            : await _windowsFactory.CreateOAuth2Window(loginContext);
        await _uiThreadProvider.InvokeAsync(window.Show);
    }

    private async Task<bool> TryToLogSilentlyAsync(LoginContext loginContext)
    {
        // Null means no silent provider produced a result. Failures of the session login below
        // also fall back to interactive login.
        var result = await _silentAuthenticationProviders.TryToAuthenticateSilently();
        if (result is null)
        {
            return false;
        }

        try
        {
            await _userSessionManager.LoginAsync(result, CancellationToken.None);
            loginContext.FinishLoginProcess(_userSessionManager.UserSession, result);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Skips the silent attempt and the sharing between callers, and uses the system-browser
    /// timeout option. It returns whatever result the context holds when the wait ends or is
    /// cancelled.
    /// </summary>
    public async Task<AuthenticationResult?> RequestUserToReauthenticateAsync(CancellationToken ct = default)
    {
        using var scope = _lifetimeScope.BeginLifetimeScope();
        var loginOptions = scope.Resolve<IOptionsSnapshot<LoginWindowOptions>>().Value;
        var reauthenticationContext = new ReauthenticationContext(new AsyncManualResetEvent(), ct);
        await ExecuteInteractiveLoginAsync(RequestOptions.WithSystemBrowserTimeout, reauthenticationContext, loginOptions);

        // wait for login, or login cancellation
        try
        {
            await reauthenticationContext.FinishEvent.WaitAsync(ct);
        }
        catch (OperationCanceledException)
        {
            // do nothing
        }

        return reauthenticationContext.AuthenticationResult;
    }
}
