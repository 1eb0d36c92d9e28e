/*
 * Sets up and maintains the notification-area icon. Initialize takes the TaskbarIcon from the
 * application resources, binds it to the context menu view model, loads the themed icon, and wires
 * left-click to bring tracked windows forward and show the user state window. The icon file is
 * reloaded whenever the icon's theme changes, retrying until the load succeeds. Session state
 * changes are re-raised as PropertyChanged for UserHasManageSettingsRights on the icon's
 * dispatcher, so Initialize must run before any StateChanged is raised.
 */
using DesktopClient.Agent.Win.UiWindows;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Shared.Configuration.Options;
using CommunityToolkit.WinUI;
using H.NotifyIcon;
using Microsoft.Extensions.Options;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Polly;
using System.ComponentModel;
using System.Drawing;

namespace DesktopClient.Agent.Win.Services;

internal class TrayIconService : ITrayIconService, INotifyPropertyChanged, IDisposable
{
    private TaskbarIcon _trayIcon;

    private bool disposedValue;

    private readonly ILogger _logger;
    private readonly AppOptions _appOptions;
    private readonly UserStateWindow _userStateWindow;
    private readonly OpenedWindowsMonitor _openedWindowsMonitor;
    private readonly UserSessionManager _userSessionManager;
    private readonly ContextMenuViewModel _contextMenuViewModel;

    /// <summary>
    /// Short-circuits to false when no user is logged in, so UserSession is only dereferenced for a
    /// logged-in session.
    /// </summary>
    public bool UserHasManageSettingsRights =>
        _userSessionManager.IsLoggedIn && _userSessionManager.UserSession.User.HasManageSettingsRights;

    public event PropertyChangedEventHandler PropertyChanged;
    private readonly CancellationTokenSource _cancellationTokenSource = new();

    public TrayIconService(ILogger<TrayIconService> logger, IOptions<AppOptions> appOptions,
        UserSessionManager userSessionManager, UserStateWindow userStateWindow,
        OpenedWindowsMonitor openedWindowsMonitor,
        ContextMenuViewModel contextMenuViewModel)
    {
        _logger = logger;
        _userStateWindow = userStateWindow;
        _openedWindowsMonitor = openedWindowsMonitor;
        _userSessionManager = userSessionManager;
        _contextMenuViewModel = contextMenuViewModel;
        _appOptions = appOptions.Value;

        _userSessionManager.StateChanged += (s, e) =>
        {
            // Marshalled onto the icon's dispatcher so that bindings on the property update on the
            // UI thread; this uses _trayIcon, which is set in Initialize.
            _trayIcon.DispatcherQueue.TryEnqueue(() =>
            {
                PropertyChanged?.Invoke(
                    this,
                    new PropertyChangedEventArgs(nameof(UserHasManageSettingsRights))
                );
            });
        };
    }

    private async void OnThemeChanged(FrameworkElement sender, object args)
    {
        // Retries UpdateIcon every 5 seconds with no attempt limit, logging each failure at debug
        // level. It stops when a load succeeds or when the token source is cancelled.
        await Policy
           .Handle<Exception>()
           .WaitAndRetryForeverAsync(retryCount => TimeSpan.FromSeconds(5), (exception, time) =>
           {
               _logger.LogDebug(
                   "Changing tray icon failed. | Error={Message}",
                   exception.Message
               );
           })
           .ExecuteAsync(ct => UpdateIcon(), _cancellationTokenSource.Token);
    }

    private Task UpdateIcon()
    {
        return _trayIcon.DispatcherQueue.EnqueueAsync(() =>
        {
            try
            {
                // The path comes from the icon's current theme and the brand; for example,
                // ActualTheme Dark gives Assets\Dark\AppIcons\{Brand}\SystrayIcon.ico. A load
                // failure is returned as a faulted task so the retry policy sees it and tries
                // again.
                _trayIcon.Icon = new Icon($"Assets\\{_trayIcon.ActualTheme}\\AppIcons\\{_appOptions.Brand}\\SystrayIcon.ico");
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
               return Task.FromException(ex);
            }
            
        });
    }
    public void Initialize()
    {
        var leftClickCommand = new XamlUICommand();
        leftClickCommand.ExecuteRequested += ShowStatusWindowsCommand_ExecuteRequested;
        _trayIcon = (TaskbarIcon)(Application.Current.Resources["TrayBarIcon"]);
        _trayIcon.DataContext = _contextMenuViewModel;
        _trayIcon.ToolTipText = _appOptions.BrandedAppName;
        // The first icon uses the application's requested theme, because ActualThemeChanged is
        // only subscribed at the end of Initialize.
        _trayIcon.Icon = new Icon($"Assets\\{Application.Current.RequestedTheme}\\AppIcons\\{_appOptions.Brand}\\SystrayIcon.ico");
        _trayIcon.ToolTipText = _appOptions.BrandedAppName; 
        _trayIcon.LeftClickCommand = leftClickCommand;
        _trayIcon.ForceCreate(true);
        _trayIcon.ActualThemeChanged += OnThemeChanged;
    }

    private async void ShowStatusWindowsCommand_ExecuteRequested(object sender, ExecuteRequestedEventArgs args)
    {
        // MoveAllToFront only queues Show on each tracked window's dispatcher, and the user state
        // window is shown after that queuing.
        _openedWindowsMonitor.MoveAllToFront();

        // delay needed so window could be properly shown
        await Task.Delay(20);
        _userStateWindow.Show();
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                _cancellationTokenSource.Dispose();
                // _trayIcon is still null if Initialize never ran, hence the null-conditional
                // call.
                _trayIcon?.Dispose();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
