/*
 * Hosts a small always-on-top state window anchored at the lower-left corner, backed by a state
 * view model and a context-menu view model. The constructor loads a branded icon, builds the
 * markup, places the window and subscribes to the view model's activation request, which shows the
 * window again. Losing focus hides the window and tells the view model; gaining focus re-asserts
 * always-on-top and lets the view model react. Hyperlink buttons open the URI kept in their Tag
 * through Explorer.
 */
using System.Diagnostics;

using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Win.UiWindows.UserControls;
using DesktopClient.Shared.Configuration.Options;

using H.NotifyIcon;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

using Windows.Foundation;

namespace DesktopClient.Agent.Win.UiWindows;

internal partial class UserStateWindow : BaseWindow
{
    private readonly ILogger _logger;
    private readonly AppOptions _appOptions;

    public ContextMenuViewModel ContextMenuViewModel { get; }

    public StateViewModel StateViewModel { get; }

    public ImageSource _iconImageSource { get; set; }

    public ImageSource IconImageSource
    {
        get => _iconImageSource;
        set => _iconImageSource = value;
    }

    public UserStateWindow(
        ILogger<UserStateWindow> logger,
        IOptions<AppOptions> appOptions,
        StateViewModel stateViewModel,
        ContextMenuViewModel contextMenuViewModel)
    {
        _logger = logger;
        _appOptions = appOptions.Value;
        ContextMenuViewModel = contextMenuViewModel;
        StateViewModel = stateViewModel;

        // Runs before InitializeComponent so IconImageSource already holds the image when the
        // markup is built; a failed load leaves it null.
        SetIconImage();
        InitializeComponent();

        Initialize(
            appOptions.Value,
            prefferedLaunchSize: null,
            windowAligment: BaseWindow.WindowAligment.LeftDownCorner,
            isAlwaysOnTop: true,
            hasOwnTitleBar: true,
            isMaximizable: true,
            isResizable: true);

        SetRoundedBorderToWindow();
        // Kept out of Alt+Tab and task switchers.
        AppWindow.IsShownInSwitchers = false;

        // The window is hidden rather than closed elsewhere, so this handler can bring the same
        // instance back with Show.
        StateViewModel.WindowActivationRequested += OnWindowActivateRequested;
    }

    private void SetIconImage()
    {
        try
        {
            IconImageSource = new BitmapImage(new Uri("ms-appx:///Assets/Light/AppIcons/" + _appOptions.Brand + "/AppIcon.ico"));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to load a custom image.");
        }
    }

    private async void UserStateWindow_Activated(object sender, WindowActivatedEventArgs args)
    {
        // Clicking away from the window deactivates it, which notifies the view model and then
        // hides the window.
        if (args.WindowActivationState == WindowActivationState.Deactivated)
        {
            StateViewModel.WindowDeactivated();
            WindowExtensions.Hide(this, true);
        }
        else
        {
            ((AppWindow.Presenter as Microsoft.UI.Windowing.OverlappedPresenter)!).IsAlwaysOnTop = true;

            await StateViewModel.WindowActivated();
        }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        WindowExtensions.Hide(this, true);
    }

    private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
    {
        var button = (HyperlinkButton)sender;
        // The link target travels in the button's Tag as a Uri.
        var uri = button.Tag as Uri;
        try
        {
            // The URI is passed to Explorer as one argument, so it opens with whatever handler
            // Windows has for it.
            var startInfo = new ProcessStartInfo("explorer.exe");
            startInfo.ArgumentList.Add(uri.ToString());
            Process.Start(startInfo);
        }
        catch (Exception ex)
        {
            _logger.LogWarning("Opening URI link failed | Uri={Uri} | Error={Message}", uri.ToString(), ex.Message);
        }
    }

    private void OnWindowActivateRequested(object sender, EventArgs e)
    {
        Show();
    }
}
