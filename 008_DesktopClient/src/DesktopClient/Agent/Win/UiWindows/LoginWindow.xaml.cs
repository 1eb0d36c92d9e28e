using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using H.NotifyIcon;
using Microsoft.Extensions.Options;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using System;

namespace DesktopClient.Agent.Win.UiWindows;

/// <summary>
/// The Windows.Win32.UI.WindowsAndMessaging.WS_MINIMIZEBOX and Windows.Win32.UI.WindowsAndMessaging.WS_MAXIMIZEBOX can not be removed or hidden.
/// https://learn.microsoft.com/en-us/windows/apps/develop/ui-input/display-ui-objects#appwindow-features-by-presenter
/// There are two way to handle this.
/// 1. To have a fixed size window 
///    1.1 Setting Resizable="False"
///    1.2 https://stackoverflow.com/questions/28462208/how-to-disable-the-minimize-button-on-winform
///        https://github.com/dotnet/winforms/issues/3407 GetWindow Rect and use SetWindowPos(hwnd, IntPtr.Zero, X, Y, width, height, ...)
/// 2. https://github.com/microsoft/microsoft-ui-xaml/issues/7595
///    Subclass the Win32 window, Set WS_EX_DLGMODAL and handle WM_NCACTIVIAT
/// </summary>
internal sealed partial class LoginWindow : BaseWindow, IWindow
{
    public LoginViewModel Model { get; private set; }

    private const int WindowHeightWithOAuth2Enabled = 187;
    private const int WindowHeightIdCardOnly = 83;

    public LoginWindow(ITranslationProvider translationProvider,
        IOptionsSnapshot<LoginWindowOptions> loginWindowOptions, LoginViewModel loginViewModel)
    {
        Model = loginViewModel;
        Model.Window = this;

        InitializeComponent();

        // The window is 187 px high when OAuth2 is among the login methods, otherwise 83 px for ID
        // card login only.
        var height = loginWindowOptions.Value.AuthenticationOptions.LoginMethods.HasFlag(LoginMethods.OAuth2) ? WindowHeightWithOAuth2Enabled : WindowHeightIdCardOnly;
        Initialize(loginWindowOptions.Value.AppOptions, translationProvider.GetTranslation("Login.WindowTitle"),
            new Windows.Foundation.Size(350, height), WindowAligment.Center, false, false, false, false, true);
        // Preview events arrive before the focused control handles the key, so card swipe input is
        // seen wherever focus is.
        ContentAsFrameworkElement.PreviewKeyDown += OnPreviewKeyDown;
        Model.CloseRequested += OnCloseRequest;
    }

    private async void OnPreviewKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // The virtual key code is passed as a char. For letters and digits it equals the uppercase
        // ASCII character, e.g. VirtualKey.A (65) becomes 'A'.
        var keyEventArgs = new KeyEventArgs((char)e.OriginalKey);
        await Model.OnKeyDownAsync(keyEventArgs);

        e.Handled = keyEventArgs.Handled;
    }

    private void OnCloseRequest(object? sender, EventArgs e)
    {
        // CloseRequested may come from a non-UI thread, so Close is queued on the window's
        // dispatcher.
        DispatcherQueue.TryEnqueue(Close);
    }

    private void OnHidingRequest(object? sender, EventArgs e)
    {
        DispatcherQueue.TryEnqueue(() => WindowExtensions.Hide(this, true));
    }

    /// <summary>
    /// The model gives icon paths relative to the application folder, such as
    /// \Assets\Light\AppIcons\{Brand}\IdCard.svg.
    /// </summary>
    private static Uri ToAppUri(string path) => new("ms-appx:///" + path.TrimStart('\\').Replace('\\', '/'));
}
