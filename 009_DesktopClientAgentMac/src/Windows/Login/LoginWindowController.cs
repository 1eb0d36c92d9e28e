/*
 * Controls the login window, which is loaded from the "LoginWindow" nib and driven by a
 * LoginViewModel. The dependency-injected constructor reads the options and translates the title.
 * It also gives the model a reference back to this controller and subscribes to CloseRequested, so
 * the model can close the window. After the nib loads, the sign-in button and card box are styled
 * with the configured brand color. On close the model is told the windows are unloaded, and key
 * presses are offered to the model before the responder chain.
 */
using AppKit;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Mac.Extensions;
using DesktopClient.Agent.Mac.UiControls;
using DesktopClient.Agent.Mac.ViewModels;
using DesktopClient.Shared.Providers;
using Foundation;
using Microsoft.Extensions.Options;
using Serilog;
using Serilog.Events;
using System;
using System.Timers;
using Timer = System.Timers.Timer;
using ColorExtensions = DesktopClient.Agent.Mac.Extensions.ColorExtensions;
using LoginWindowOptions = DesktopClient.Agent.Library.Configuration.LoginWindowOptions;
using ThemeProvider = DesktopClient.Agent.Library.Providers.ThemeProvider;
using LoginViewModel = DesktopClient.Agent.Mac.ViewModels.LoginViewModel;

namespace DesktopClient.Agent.Mac.Windows.Login;

[Register(nameof(LoginWindowController))]
class LoginWindowController : WindowController<LoginViewModel>
{
    private readonly LoginWindowOptions _options;
    private readonly ThemeProvider _themeProvider;

    public override string WindowTitle { get; }


    public LoginWindowController(IntPtr handle)
        : base(handle)
    {
       
    }

    [Export("initWithCoder:")]
    public LoginWindowController(NSCoder coder)
        : base(coder)
    {
      
    }

    public LoginWindowController(IOptionsSnapshot<LoginWindowOptions> options, ITranslationProvider translationProvider, LoginViewModel loginViewModel, ThemeProvider themeProvider)
        : base("LoginWindow", loginViewModel)
    {

        // Only this constructor sets _options and _themeProvider, and AwakeFromNib reads both, so
        // the window must be created through it.
        _options = options.Value;
        _themeProvider = themeProvider;
        WindowTitle = translationProvider.GetTranslation("Login.WindowTitle");
        Model.Window = this;
        Model.CloseRequested += OnClosingRequest;
    }

    private void OnClosingRequest(object? sender, EventArgs e)
    {
        Close();
    }


    /// <summary>
    /// System.Timers raises Elapsed on a thread-pool thread, so Close is marshalled to the main
    /// thread before AppKit is touched.
    /// </summary>
    private void OnInactivityTimeoutElapsed(object sender, ElapsedEventArgs e)
    {
        InvokeOnMainThread(Close);
    }

    public override void AwakeFromNib()
    {
        // The base call runs first so the outlets are connected before SignInWithButton and
        // SwipeCardBox are used below.
        base.AwakeFromNib();

        var brandColor = ColorExtensions.ConvertToNSColor(_options.AppOptions.DefaultBrandColor);
        SignInWithButton.Init(_options.AppOptions.Brand, brandColor, _themeProvider);
        SwipeCardBox.Init(brandColor);
    }

    protected override void OnWindowWillClose(object sender, EventArgs e)
    {
        // The base handling runs before the model is notified.
        base.OnWindowWillClose(sender, e);

        Model.OnWindowsUnloaded();
    }

    /// <summary>
    /// Hides the base property so callers get the typed window; the cast throws if the nib's window
    /// is a different class.
    /// </summary>
    public new LoginWindow Window
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Compatibility", "CA1422:Validate platform compatibility", Justification = "<Pending>")]
        get { return (LoginWindow)base.Window; }
    }

    [Outlet] AppKit.NSBox DimmingBox { get; set; }

    [Outlet]
    private SignInWithButton SignInWithButton { get; set; }

    [Outlet]
    private SwipeCardBox SwipeCardBox { get; set; }

    void ReleaseDesignerOutlets()
    {
        if (DimmingBox is not null)
        {
            DimmingBox.Dispose();
            DimmingBox = null;
        }
        if (SignInWithButton is not null)
        {
            SignInWithButton.Dispose();
            SignInWithButton = null;
        }
        if (SwipeCardBox is not null)
        {
            SwipeCardBox.Dispose();
            SwipeCardBox = null;
        }
    }

    /// <summary>
    /// Events with no characters, such as modifier-only presses, go straight to the base. Otherwise
    /// only the first character is passed to the model. Because the Handled check comes after the
    /// await, base.KeyDown runs only after the model has finished and left the event unhandled.
    /// </summary>
    public override async void KeyDown(NSEvent theEvent)
    {
        if (string.IsNullOrEmpty(theEvent.Characters))
        {
            base.KeyDown(theEvent);
            return;
        }

        var keyEventArgs = new KeyEventArgs(theEvent.Characters[0]);

        await Model.OnKeyDownAsync(keyEventArgs);

        if (!keyEventArgs.Handled)
        {
            base.KeyDown(theEvent);
        }
    }
}
