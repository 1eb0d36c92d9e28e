/*
 * Backs the embedded OAuth2 browser window by exposing the authorization URL and inspecting each
 * navigation. A redirect that parses as a success is exchanged for a login on a pool thread
 * through the base AuthenticateAsync. Parsed results that are not successes raise
 * RefreshRequested, and error results also show an error on the UI thread. IsLoading tracks both
 * page loads and the running authentication. Closing the view sets the login context's finish
 * event.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Agent.Library.Providers.AuthUrl;
using DesktopClient.Agent.Library.Providers.UI;
using DesktopClient.Agent.Library.Providers.UserErrorProviders;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Shared.Configuration.Options;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Library.ViewModels;

public class OAuth2ViewModel : BaseLoginViewModel
{
    private readonly AuthUrlProvider _authUrlProvider;
    private readonly LoginUserErrorProvider _loginUserErrorProvider;

    /// <summary>
    /// Starts true so that loading is shown before the first navigation completes.
    /// </summary>
    private bool _isLoading = true;

    public IWindow Window { get; set; }

    public event EventHandler RefreshRequested;

    public ICommand ViewClosedCommand => new RelayCommand(OnClosed);

    /// <summary>
    /// A new Uri is built from the provider's URL on every read.
    /// </summary>
    public Uri OAuth2Url => new Uri(_authUrlProvider.GetUrl());

    public bool IsLoading
    {
        get => _isLoading;
        set => SetValue(ref _isLoading, value);
    }

    public OAuth2ViewModel(IOptionsSnapshot<GeneralOptions> generalOptions, IOptionsSnapshot<LoginWindowOptions> loginWindowOptions, UserSessionManager userSessionManager, IAuthenticationProvider authenticationProvider, AuthUrlProvider authUrlProvider, IUiThreadProvider uiThreadProvider, LoginUserErrorProvider loginUserErrorProvider, LoginContextBase loginContext) : base(generalOptions.Value, loginWindowOptions.Value.PublicClientOptions, userSessionManager, authenticationProvider, loginContext, uiThreadProvider)
    {
        _authUrlProvider = authUrlProvider;
        _loginUserErrorProvider = loginUserErrorProvider;
    }

    /// <summary>
    /// Returns true only when a successful redirect was parsed and authentication started. It
    /// returns false for empty, unparsable or unsuccessful URLs.
    /// </summary>
    public bool OnNavigationStarted(string uri)
    {
        if (string.IsNullOrEmpty(uri))
        {
            return false;
        }

        IsLoading = true;

        if (_authUrlProvider.TryParseUrl(uri, out var result))
        {
            if (result.IsSuccess())
            {
                // Runs on a pool thread and is not awaited, so the navigation handler returns at
                // once.
                Task.Run(() => AuthenticateUserAsync(result));
                return true;
            }

            // Raised for every parsed result that is not a success, before any error handling.
            RefreshRequested?.Invoke(this, EventArgs.Empty);

            if (result.IsError())
            {
                // The returned task is discarded, so the error display runs without blocking
                // navigation.
                _ = ProcessErrorAsync(result);
            }
        }

        return false;
    }

    private Task ProcessErrorAsync(ParsingResult result)
    {
        // Marshalled to the UI thread because the error provider works with the window.
        return UiThreadProvider.InvokeAsync(() =>
        {
            RefreshRequested?.Invoke(this, EventArgs.Empty);
            return _loginUserErrorProvider.ProcessOAuthErrorResult(Window, result);
        });
    }

    private async Task AuthenticateUserAsync(ParsingResult parsingOAuthResult)
    {
        async Task<AuthenticationResult> AuthenticationFunc()
        {
            // The code and redirect URI come from the parsed redirect, tagged as an OAuth2 login.
            var authorizationParams = new AuthorizationCodeParams(
                parsingOAuthResult.Code,
                parsingOAuthResult.RedirectUri,
                Shared.Models.LoginMethods.OAuth2);

            return await AuthenticationProvider.WithAuthorizationCodeAsync(authorizationParams, CancellationToken.None);
        }

        try
        {
            await AuthenticateAsync(AuthenticationFunc, ex => UiThreadProvider.InvokeAsync(async () =>
            {
                RefreshRequested?.Invoke(this, EventArgs.Empty);
                await _loginUserErrorProvider.ProcessExceptionAuthorizationWithCode(Window, ex);
            }));
        }
        finally
        {
            // IsLoading is reset on the UI thread whether authentication succeeded or failed.
            await UiThreadProvider.InvokeAsync(() => IsLoading = false);
        }
    }

    public void OnNavigationCompleted()
    {
        IsLoading = false;
    }

    /// <summary>
    /// Releases anything awaiting the finish event when the window closes.
    /// </summary>
    private void OnClosed()
    {
        LoginContext.FinishEvent.Set();
    }
}
