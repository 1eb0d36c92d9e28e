/*
 * Drives the login window, which offers OAuth2 sign-in through either the system browser or a
 * separate OAuth2 window, and card login from keystrokes. Each key goes to a CardReader, and once
 * it reports a finished read the card value is authenticated through the base class's
 * AuthenticateAsync. Both OAuth2 paths hand the LoginContext to another component, set the field
 * to null and then ask the window to close. With the field null, the unload handler does not set
 * the finish event for a context that another component now owns.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Agent.Library.Providers.UI;
using DesktopClient.Agent.Library.Providers.UserErrorProviders;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.Utils;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Library.ViewModels;

public class LoginViewModel : BaseLoginViewModel
{
    private bool _loginOnGoing;
    /// <summary>
    /// Guard against overlapping card logins; it is read and written only inside lock(_cardReader).
    /// </summary>
    private bool _loginCardOnGoing;

    private readonly CardReader _cardReader;

    private readonly LoginWindowOptions _loginWindowOptions;
    private readonly LoginUserErrorProvider _loginUserErrorProvider;

    private readonly SignInWithSystemBrowserProvider _loginWithSystemBrowserProvider;

    private readonly IWindowsFactory _windowsFactory;
    private readonly ThemeProvider _themeProvider;

    public IWindow Window { get; set; }

    /// <summary>
    /// A new command object is created on every read of the property.
    /// </summary>
    public ICommand ViewUnloadedCommand => new RelayCommand(OnWindowUnloaded);

    public ICommand SignButtonClickCommand => new AsyncRelayCommand(ShowOAuth2DialogAsync);

    public bool LoginOnGoing
    {
        get => _loginOnGoing;
        set => SetValue(ref _loginOnGoing, value);
    }

    /// <summary>
    /// Dims the view to 0.7 while a login is running and is fully opaque otherwise.
    /// </summary>
    public double Opacity
    {
        get
        {
            if (!LoginOnGoing)
            {
                return 1;
            }

            return 0.7;
        }
    }

    /// <summary>
    /// Path of the icon, built from the current theme and the configured brand.
    /// </summary>
    public string SignInButtonIcon => $"\\Assets\\{_themeProvider.GetTheme()}\\AppIcons\\{_loginWindowOptions.AppOptions.Brand}\\SignInIcon.svg";
    public string IdCardIcon => $"\\Assets\\{_themeProvider.GetTheme()}\\AppIcons\\{_loginWindowOptions.AppOptions.Brand}\\IdCard.svg";

    /// <summary>
    /// True only when the configured LoginMethods flags include OAuth2.
    /// </summary>
    public bool OAuth2Enabled => _loginWindowOptions.AuthenticationOptions.LoginMethods.HasFlag(LoginMethods.OAuth2);

    public LoginViewModel(IAuthenticationProvider authenticationProvider, IOptionsSnapshot<LoginWindowOptions> options, IOptionsSnapshot<GeneralOptions> generalOptions, IWindowsFactory windowsFactory, SignInWithSystemBrowserProvider loginWithSystemBrowserProvider, UserSessionManager userSessionManager, ThemeProvider themeProvider, LoginUserErrorProvider loginUserErrorProvider, LoginContextBase loginContext, IUiThreadProvider uiThreadProvider) : base(generalOptions.Value, options.Value.PublicClientOptions, userSessionManager, authenticationProvider, loginContext, uiThreadProvider)
    {
        _loginWindowOptions = options.Value;
        _windowsFactory = windowsFactory;
        _themeProvider = themeProvider;

        _loginUserErrorProvider = loginUserErrorProvider;
        _loginWithSystemBrowserProvider = loginWithSystemBrowserProvider;

        _cardReader = new CardReader(200);
    }

    /// <summary>
    /// Releases anything awaiting the context's finish event when the view unloads; the null check
    /// covers the case where an OAuth2 path has already handed the context off.
    /// </summary>
    private void OnWindowUnloaded()
    {
        LoginContext?.FinishEvent.Set();
    }

    private async Task ShowOAuth2DialogAsync()
    {
        // With the system browser, the provider takes the context, and this view model drops it
        // and closes without setting LoginOnGoing.
        if (_loginWindowOptions.AuthenticationOptions.Browser == BrowserType.System)
        {
            _loginWithSystemBrowserProvider.StartAuthentication(new SignInWithSystemBrowserProviderOptions(), LoginContext);
            LoginContext = null;
            RaiseCloseRequestEvent();
            return;
        }

        LoginOnGoing = true;

        try
        {
            // The new window receives the same context, so the finish event is set later by that
            // window rather than by this view.
            var window = await _windowsFactory.CreateOAuth2Window(LoginContext);
            window.Show();

            LoginContext = null;
            RaiseCloseRequestEvent();
        }
        finally
        {
            LoginOnGoing = false;
        }
    }

    /// <summary>
    /// Processed consumes the key; Finished authenticates with the collected card value before
    /// marking the key handled. Any other result leaves Handled false so the key passes on.
    /// </summary>
    public async Task OnKeyDownAsync(KeyEventArgs e)
    {
        var result = _cardReader.OnKeyDown(e.Key);
        switch (result)
        {
            case CardReader.KeyUpResult.Processed:
                e.Handled = true;
                break;
            case CardReader.KeyUpResult.Finished:
                await LoginViaCardAsync();
                e.Handled = true;
                break;
        }
    }

    private async Task LoginViaCardAsync()
    {
        // The check and set of the flag happen together under the lock, so a second finished card
        // read during a running login returns at once.
        lock (_cardReader)
        {
            if (_loginCardOnGoing) return;

            _loginCardOnGoing = true;
        }

        LoginOnGoing = true;

        try
        {
            // Stops the base class's interactivity timeout timer before the card authentication
            // begins.
            StopInteractivityTimeoutTimer();

            await AuthenticateAsync();
        }
        finally
        {
            LoginOnGoing = false;
        }

        // Clearing the guard after the login attempt lets a later swipe start a new attempt.
        lock (_cardReader)
        {
            _loginCardOnGoing = false;
        }
    }

    /// <summary>
    /// Pairs an id-card authentication with the swipe-card error handler and passes both to the
    /// base AuthenticateAsync.
    /// </summary>
    private async Task AuthenticateAsync()
    {
        async Task<AuthenticationResult> AuthenticationFunc()
        {
            return await AuthenticationProvider.WithIdCardAsync(_cardReader.Value, CancellationToken.None);
        }

        Task ExceptionProcessor(Exception ex)
        {
            return _loginUserErrorProvider.ProcessExceptionSwipeCard(Window, ex);
        }

        await AuthenticateAsync(AuthenticationFunc, ExceptionProcessor);
    }
}
