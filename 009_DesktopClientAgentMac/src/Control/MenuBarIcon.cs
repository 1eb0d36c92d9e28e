/*
 * Runs the application's menu bar status item as the tray icon service. Initialize creates the
 * status item and subscribes to connection state, user login, and job changes for each session.
 * While a session reports any jobs, a one-second timer flashes the icon by switching it between
 * template and full-colour rendering. The flashing stops when there are no jobs or the connection
 * drops. Clicking the icon brings tracked windows to the front and toggles a popover showing the
 * user info controller. A window activation request shows the same popover, or a system
 * notification when the status item's window sits at the top edge of the main screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using DesktopClient.Agent.Mac.Windows.StateView;
using DesktopClient.Agent.Mac.Extensions;
using DesktopClient.Shared.RestApi;
using System.Timers;
using CoreGraphics;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Shared.RestApi.Models.Jobs;
using Foundation;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.Services.Connection;
using DesktopClient.Agent.Mac.Services;
using DesktopClient.Agent.Library.SessionManagment;

namespace DesktopClient.Agent.Mac.Control;

internal class MenuBarIcon : ITrayIconService
{
    private readonly UserInfoViewController _userInfoViewController;
    /// <summary>
    /// Connected and Disconnected are drawn the same way, as a template image. Only Flash switches
    /// to full-colour rendering.
    /// </summary>
    private enum ImageStates
    {
        Connected,
        Disconnected,
        Flash
    }

    private bool _isFlashing;

    private NSStatusItem statusBarIcon;

    private NSViewController currentPopoverView;
    private readonly NSImage _icon;
    private readonly ConnectionService _connectionService;
    private readonly OpenedWindowsMonitor _openedWindowsMonitor;
    private readonly UserSessionManager _userSessionManager;
    private static string IconNormal => "AppIcon.png";

    private event EventHandler<bool> IconFlashingStateChanged;

    /// <summary>
    /// One tick per second, so one full flash cycle, on and back, takes two seconds.
    /// </summary>
    private readonly System.Timers.Timer iconFlashTimer = new(1000);
    /// <summary>
    /// A transient popover closes by itself when the user clicks outside it.
    /// </summary>
    private readonly NSPopover statusBarPopover = new()
    {
        Behavior = NSPopoverBehavior.Transient
    };

    private bool IsFlashing
    {
        get => _isFlashing;
        set
        {
            // The event is raised only on a real change, so the timer is not started or stopped
            // twice.
            if (value == IsFlashing) return;
            _isFlashing = value;
            IconFlashingStateChanged?.Invoke(this, value);
        }
    }

    /// <summary>
    /// Points to the most recently constructed instance.
    /// </summary>
    public static MenuBarIcon CurrentMenuBarIcon { get; set; }

    public MenuBarIcon(UserInfoViewController userInfoViewController, ConnectionService connectionService, OpenedWindowsMonitor openedWindowsMonitor, UserSessionManager userSessionManager)
    {
        _userInfoViewController = userInfoViewController;
        CurrentMenuBarIcon = this;
        _connectionService = connectionService;
        _openedWindowsMonitor = openedWindowsMonitor;
        _userSessionManager = userSessionManager;
        _userInfoViewController.WindowActivationRequested += OnWindowActivationRequested;

        // A copy is kept so that later size and template changes do not change the shared named
        // image.
        _icon = (NSImage)AppKit.NSImage.ImageNamed(IconNormal).Copy();
    }

    private void OnWindowActivationRequested(object sender, EventArgs e)
    {
        NSApplication.SharedApplication.InvokeOnMainThread(ShowPopover); //service is on another thread => UI must be changed on UI thread
    }

    /// <summary>
    /// Must be called once before icon updates, because every UpdateIconImage call reads the status
    /// item created here.
    /// </summary>
    public void Initialize()
    {
        IconFlashingStateChanged += MenuBarIcon_IconFlashingStateChanged;
        iconFlashTimer.Elapsed += IconFlashTimer_Elapsed;
        GenerateMenuBarIcon();
        _userSessionManager.UserLogged += OnUserLogged;
        _connectionService.StateChanged += OnConnectionStateChanged;
    }

    private void OnUserLogged(object sender, UserSession e)
    {
        // Job changes are watched for each session, and the handlers are removed again when that
        // session ends.
        e.JobRepository.JobsChanged += OnJobsChanged;
        e.SessionEnded += OnSessionEnded;
    }

    private void OnSessionEnded(object sender, EventArgs e)
    {
        (sender as UserSession)!.SessionEnded -= OnSessionEnded;
        (sender as UserSession)!.JobRepository.JobsChanged -= OnJobsChanged;
    }

    private void OnConnectionStateChanged(object sender, ConnectionState e)
    {
        if (e != ConnectionState.Connected)
        {
            // Any state other than Connected stops the flashing. Entering Connected does not start
            // it again until the next job change.
            IsFlashing = false;
        }
        UpdateIconImage();
    }

    private void UpdateIconImage(ImageStates status)
    {
        var toTemplate = !(status == ImageStates.Flash);
        // Nothing changes when the wanted rendering mode already matches the current image.
        if (toTemplate == statusBarIcon.Button.Image.Template) return;
        
        // The image is reassigned before the flag is set, so the button redraws with the new
        // rendering mode.
        statusBarIcon.Button.Image = _icon;
        
        statusBarIcon.Button.Image.Template = toTemplate;
    }

    private void UpdateIconImage()
    {
        // Connection and timer events can arrive on other threads, so the button is updated on the
        // main thread.
        NSRunningApplication.CurrentApplication.InvokeOnMainThread(() =>
        {
            UpdateIconImage(_connectionService.ConnectionState == ConnectionState.Connected
                ? ImageStates.Connected
                : ImageStates.Disconnected);
        });
    }

    public void ShowPopover()
    {
        // The new controller is recorded before the old one is told it will disappear, so
        // currentPopoverView is already the user info controller during that call.
        var oldView = currentPopoverView;
        currentPopoverView = _userInfoViewController;
        oldView?.ViewWillDisappear();

        // The notification path is taken only when no popover view was active before and the
        // status item's window origin equals the main screen height. In every other case the
        // popover is shown.
        if (statusBarIcon.Button.Window.Frame.Y.AlmostEqualTo(NSScreen.MainScreen.Frame.Height) && oldView == null)
        {
            ShowFullScreenNotification();
        }
        else
        {
            DisplayPopover(currentPopoverView);
        }
    }

    public void DisplayPopover(NSViewController controller)
    {
        statusBarPopover.ContentViewController = controller;
        // The popover takes the controller view's current frame size, so the view must have its
        // final size before this call.
        statusBarPopover.ContentSize = controller.View.Frame.Size;
        // MinYEdge anchors the popover to the lower edge of the status button.
        statusBarPopover.Show(statusBarIcon.Button.Bounds, statusBarIcon.Button, NSRectEdge.MinYEdge);
        statusBarPopover.AccessibilityFrontmost = true;
    }

    public void RemovePopover()
    {
        HidePopover();
        // The user info controller is shared and reused, so only other controllers are disposed.
        if (currentPopoverView != _userInfoViewController)
            currentPopoverView?.Dispose();
        currentPopoverView = null;
    }

    public void HidePopover()
    {
        statusBarPopover.Close();
    }

    private void GenerateMenuBarIcon()
    {
        statusBarIcon = NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Square);
        statusBarIcon.Button.Activated += StatusBarIconClicked; // Handles clicking on icon

        statusBarIcon.Button.Image = _icon;
        // The icon is drawn at 15x15 points as a template, so by default the system tints it for
        // the menu bar appearance.
        statusBarIcon.Button.Image.Size = new CGSize(15, 15);
        statusBarIcon.Button.Image.Template = true;
    }

    private void StatusBarIconClicked(object sender, EventArgs e)
    {
        // Tracked windows are raised on every click, whether the popover then opens or closes.
        _openedWindowsMonitor.MoveWindowsToFront();

        if (!statusBarPopover.Shown)
        {
            ShowPopover();
        }
        else
        {
            HidePopover();
        }
    }

    private static void ShowFullScreenNotification()
    {
        var jobNotification = new NSUserNotification();

        jobNotification.Title =  "JobReceivedTitle".Translate();
        jobNotification.InformativeText = "JobReceivedDescription".Translate();
        NSUserNotificationCenter.DefaultUserNotificationCenter.DeliverNotification(jobNotification);
        // The notification is withdrawn after 5 seconds on a background task.
        Task.Run(async () =>
        {
            await Task.Delay(5000);
            NSUserNotificationCenter.DefaultUserNotificationCenter.RemoveDeliveredNotification(jobNotification);
        });
    }

    private void OnJobsChanged(object sender, IEnumerable<Job> e)
    {
        // Any job in the list starts flashing, and an empty list stops it.
        IsFlashing = e.Any();
        UpdateIconImage();
    }

    private void MenuBarIcon_IconFlashingStateChanged(object sender, bool e)
    {
        if (e)
        {
            iconFlashTimer.Start();
        }
        else
        {
            iconFlashTimer.Stop();
            // After stopping, the icon goes back to the template image for the current connection
            // state, in case the last tick left it in full colour.
            UpdateIconImage();
        }
    }

    private void IconFlashTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        // Skips ticks that were already running when the flashing stopped.
        if (IsFlashing == false) return;

        NSRunningApplication.CurrentApplication.InvokeOnMainThread(() =>
            {
                // Each tick switches the mode. A template image becomes Flash, and a full-colour
                // image goes back to the connection-state image.
                if (statusBarIcon.Button.Image.Template)
                {
                    UpdateIconImage(ImageStates.Flash);
                }
                else
                {
                    UpdateIconImage();
                }
            }
        );
    }
}
