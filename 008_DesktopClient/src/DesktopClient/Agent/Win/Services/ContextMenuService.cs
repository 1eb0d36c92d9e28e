/*
 * Connects the tray context menu's XAML commands, looked up by key in the application resources,
 * to handlers. Each handler forwards to the matching ContextMenuViewModel command, opens a window
 * or log file, refreshes configuration over IPC, or shuts the app down. The constructor subscribes
 * every handler, so Application.Current and its resources must exist before this service is built.
 * The capture-drivers, log-file and refresh paths catch failures and log them. The configuration
 * refresh also reports its outcome through a notification built from translation keys.
 */
using System.Diagnostics;
using DesktopClient.Agent.Win.Startup;
using DesktopClient.Agent.Win.UiWindows;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Shared.Models;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Ipc.Common.Services;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Options;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;

namespace DesktopClient.Agent.Win.Services;

internal class ContextMenuService
{
    private readonly ILogger _logger;
    private readonly WindowsFactory _windowFactory;
    private readonly ContextMenuViewModel _contextMenuViewModel;
    private readonly StorageOptions _storageOptions;
    private readonly AppOptions _appOptions;
    /// <summary>
    /// Proxy for IConfigurationService across the IPC boundary; each call goes through CallAsync
    /// with a lambda that picks the remote method.
    /// </summary>
    private readonly ICallerProxy<IConfigurationService> _configurationService;
    private readonly INotificationService _notificationService;

    /// <summary>
    /// Each resource key must name a XamlUICommand in Application.Current.Resources, or the lookup
    /// or cast throws and construction fails. Handlers are attached per instance, so constructing a
    /// second instance would run every handler twice per menu click.
    /// </summary>
    public ContextMenuService(ILogger<ContextMenuService> logger,
        IOptions<StorageOptions> storageOptions, IOptions<AppOptions> appOptions,
        WindowsFactory windowFactory, ContextMenuViewModel contextMenuViewModel,
        ICallerProxy<IConfigurationService> configurationService, INotificationService notificationService)
    {
        _logger = logger;
        _windowFactory = windowFactory;
        // IOptions<T>.Value is read once here, so later option reloads are not seen by this
        // instance.
        _storageOptions = storageOptions.Value;
        _appOptions = appOptions.Value;
        _configurationService = configurationService;
        _notificationService = notificationService;

        ((XamlUICommand)Application.Current.Resources["ExitApplicationCommand"]).ExecuteRequested +=
            ExitApplicationCommand_ExecuteRequested;
        ((XamlUICommand)Application.Current.Resources["OpenAgentLog"]).ExecuteRequested +=
            OpenAgentLogCommand_ExecuteRequested;
        ((XamlUICommand)Application.Current.Resources["OpenServiceLog"]).ExecuteRequested +=
            OpenServiceLogCommand_ExecuteRequested;
        ((XamlUICommand)Application.Current.Resources["CollectLogs"]).ExecuteRequested +=
            CollectLogsCommand_ExecuteRequested;
        ((XamlUICommand)Application.Current.Resources["CaptureDrivers"]).ExecuteRequested +=
            CaptureDriversCommand_ExecuteRequested;
        ((XamlUICommand)Application.Current.Resources["UpdatePrinters"]).ExecuteRequested +=
            UpdatePrintersCommand_ExecuteRequested;
        ((XamlUICommand)Application.Current.Resources["GeneratePin"]).ExecuteRequested +=
            GeneratePinCommand_ExecuteRequested;
        ((XamlUICommand)Application.Current.Resources["RefreshConfiguration"]).ExecuteRequested +=
            RefreshConfiguration_ExecuteRequested;
        ((XamlUICommand)Application.Current.Resources["AboutCommand"]).ExecuteRequested += AboutCommand_ExecuteRequested;
        ((XamlUICommand)Application.Current.Resources["HelpCommand"]).ExecuteRequested += HelpCommand_ExecuteRequested;

        _windowFactory = windowFactory;
        _logger = logger;
        _contextMenuViewModel = contextMenuViewModel;
    }

    /// <summary>
    /// The Help, About, GeneratePin, UpdatePrinters and CollectLogs handlers all forward to the
    /// view model's ICommand with a null parameter. They check CanExecute first so that a disabled
    /// command does nothing.
    /// </summary>
    private void HelpCommand_ExecuteRequested(XamlUICommand sender, ExecuteRequestedEventArgs args)
    {
        if (_contextMenuViewModel.HelpCommand.CanExecute(null))
        {
            _contextMenuViewModel.HelpCommand.Execute(null);
        }
    }

    private void AboutCommand_ExecuteRequested(XamlUICommand sender, ExecuteRequestedEventArgs args)
    {
        if (_contextMenuViewModel.AboutCommand.CanExecute(null))
        {
            _contextMenuViewModel.AboutCommand.Execute(null);
        }
    }

    private void GeneratePinCommand_ExecuteRequested(XamlUICommand sender, ExecuteRequestedEventArgs args)
    {
        if (_contextMenuViewModel.GeneratePinCommand.CanExecute(null))
        {
            _contextMenuViewModel.GeneratePinCommand.Execute(null);
        }
    }

    private void UpdatePrintersCommand_ExecuteRequested(XamlUICommand sender, ExecuteRequestedEventArgs args)
    {
        if (_contextMenuViewModel.UpdatePrintersCommand.CanExecute(null))
        {
            _contextMenuViewModel.UpdatePrintersCommand.Execute(null);
        }
    }

    /// <summary>
    /// An exception escaping an async void handler cannot be observed by the caller and is rethrown
    /// on the UI context. Window creation and Show are therefore wrapped, and any failure is only
    /// logged.
    /// </summary>
    private async void CaptureDriversCommand_ExecuteRequested(XamlUICommand sender, ExecuteRequestedEventArgs args)
    {
        try
        {
            var window = await _windowFactory.CreateCaptureDriversWindow();
            window.Show();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while opening Capture drivers window. | Error={Message}", ex.Message);
        }
    }

    /// <summary>
    /// UseShellExecute = true makes the OS open the file with its associated application instead of
    /// trying to run it as an executable. A failure to start, such as a missing file or no
    /// associated app, is logged rather than thrown.
    /// </summary>
    private void OpenLogFile(string file)
    {
        try
        {
            var process = new Process();
            process.StartInfo = new ProcessStartInfo(file) { UseShellExecute = true };
            process.Start();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while opening log file. | Error={Message}", ex.Message);
        }
    }

    private void OpenServiceLogCommand_ExecuteRequested(XamlUICommand sender, ExecuteRequestedEventArgs args)
    {
        try
        {
            // Only files whose name starts with "service", compared case-insensitively, are
            // considered, and the most recently written one wins. For example, with service-1.log,
            // Service-2.log (written later) and agent.log, Service-2.log is opened. If nothing
            // matches, First throws and the catch below logs it.
            var newestServiceLogFile = new DirectoryInfo(_storageOptions.DataApplicationLogFolder).GetFiles()
            .Where(file => file.Name.StartsWith("service", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(x => x.LastWriteTime)
                .First();

            OpenLogFile(newestServiceLogFile.FullName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while opening service log file. | Error={Message}", ex.Message);
        }
    }

    private void OpenAgentLogCommand_ExecuteRequested(XamlUICommand sender, ExecuteRequestedEventArgs args)
    {
        // Takes the most recently written file of any name in the user log folder. GetFiles throws
        // if the folder does not exist, and First throws if it holds no files.
        var newestAgentLogFile = new DirectoryInfo(_storageOptions.UserApplicationLogFolder)
            .GetFiles()
            .OrderByDescending(x => x.LastWriteTime)
            .First();

        OpenLogFile(newestAgentLogFile.FullName);
    }

    private void CollectLogsCommand_ExecuteRequested(XamlUICommand sender, ExecuteRequestedEventArgs args)
    {
        if (_contextMenuViewModel.CollectLogsCommand.CanExecute(null))
        {
            _contextMenuViewModel.CollectLogsCommand.Execute(null);
        }
    }

    /// <summary>
    /// BootStrapper is disposed and awaited before Exit so that its resources are released while
    /// the app is still running; calling Exit first could end the process before that disposal
    /// completes.
    /// </summary>
    private async void ExitApplicationCommand_ExecuteRequested(object sender, ExecuteRequestedEventArgs args)
    {
        await BootStrapper.DisposeAsync();
        Application.Current.Exit();
    }

    private async void RefreshConfiguration_ExecuteRequested(XamlUICommand sender, ExecuteRequestedEventArgs args)
    {
        try
        {
            // The success notification is sent only after the remote refresh call has completed
            // without throwing.
            await _configurationService.CallAsync(call => call.RefreshConfigurationAsync());
            _notificationService.SendNotification(new NotificationWithTranslationsKeys { TitleKey = "Notification.ClientConfigurationRefreshed.Title" });
        }
        catch (IpcException ex) when (ex.ErrorCode == 503)
        {
            // Only an IpcException with ErrorCode 503 reaches this branch and gets the
            // server-busy-or-unavailable message. Every other failure falls through to the general
            // catch below and gets the unexpected-error message.
            _logger.LogError(ex, "Error occured while refreshing configuration. {Message}", ex.Message);
            _notificationService.SendNotification(new NotificationWithTranslationsKeys
            {
                TitleKey = "Notification.RefreshingClientConfigurationFailed.Title",
                BodyKey = "Errors.ServerIsBusyOrUnavailable",
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occured while refreshing configuration. {Message}", ex.Message);
            _notificationService.SendNotification(new NotificationWithTranslationsKeys
            {
                TitleKey = "Notification.RefreshingClientConfigurationFailed.Title",
                BodyKey = "Errors.UnexpectedError",
            });
        }
    }
}
