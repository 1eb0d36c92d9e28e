/*
 * Controls one notification window loaded from the "Notification" nib and exposes Model and Brand
 * through key-value coding for bindings. A timer closes a non-interactive notification after its
 * timeout, and the yes, cancel and dismiss buttons close it at once. Each closing path stops the
 * timer, closes the window and raises WindowClosed, with true for yes and false otherwise. A
 * copy-to-clipboard action adds a button to the body stack view.
 */
using System;
using Foundation;
using AppKit;
using System.Timers;
using CoreGraphics;
using DesktopClient.Agent.Mac.Extensions;
using DesktopClient.Agent.Mac.UiControls.Buttons;
using DesktopClient.Shared.Models;

namespace DesktopClient.Agent.Mac.Providers.Notification;

[Register("NotificationWindowController")]
public class NotificationWindowController : NSWindowController
{
    private Model _model;
    private readonly System.Timers.Timer _timer;
    private readonly DesktopClient.Shared.Models.Notification _notification;
    private BrandModel _brandModel;

    public event EventHandler<bool?> WindowClosed;

    [Export("Model")]
    public Model Model
    {
        get => _model;
        // The WillChangeValue and DidChangeValue pair notifies key-value observers, so bound views
        // update when the model is replaced.
        set
        {
            WillChangeValue("Model");
            _model = value;
            DidChangeValue("Model");
        } 
    }

    [Export("Brand")]
    public BrandModel Brand
    {
        get => _brandModel;
        set
        {
            WillChangeValue("Brand");
            _brandModel = value;
            DidChangeValue("Brand");
        }
    }

    [Outlet] private NSStackView BodyStackView { get; set; }

    // Called when created from unmanaged code
    public NotificationWindowController(IntPtr handle) : base(handle)
    {
    }

    // Called when created directly from a XIB/NIB file
    [Export("initWithCoder:")]
    public NotificationWindowController(NSCoder coder) : base(coder)
    {
    }

    // Call to load from the XIB/NIB file
    public NotificationWindowController(DesktopClient.Shared.Models.Notification notification, string brandName) : base("Notification")
    {
        _notification = notification;
        Model = new Model(notification);
        Brand = new BrandModel(brandName);
        
        _timer = new System.Timers.Timer();
        // System.Timers.Timer raises Elapsed on a pool thread, so the window work is moved to the
        // main thread. Stopping first prevents repeated firing, since the timer repeats by
        // default.
        _timer.Elapsed += (source, e) =>
        {
            _timer.Stop();

            NSRunLoop.Main.BeginInvokeOnMainThread((() =>
            {
                Window.Close();
                WindowClosed.Invoke(this, false);
            }));
        };
        // A zero or negative timeout falls back to 100000 ms, that is 100 seconds.
        _timer.Interval = notification.Timeout.TotalMilliseconds > 0 ? notification.Timeout.TotalMilliseconds : 100000;
    }

    /// <summary>
    /// Initializes the window, auto closes a non-interactive notification after its timeout and configures the notification action. 
    /// </summary>
    public override void WindowDidLoad()
    {
        base.WindowDidLoad();

        // Interactive notifications have no timer and stay until a button is pressed.
        if (!Model.UserInteractive)
        {
            _timer.Start();
        }
        
        if (_notification.NotificationAction != null)
        {
            InitializeNotificationAction();
        }
    }

    /// <summary>
    /// Subscribes to the button properly and adds it to the BodyStackView
    /// </summary>
    private void InitializeNotificationAction()
    {
        // Only the copy-to-clipboard action type adds a control; any other action type adds
        // nothing.
        if (_notification.NotificationAction is CopyToClipboardNotificationAction copyToClipboardNotificationAction)
        {
            BodyStackView.AddArrangedSubview(new CopyToClipboardButton(copyToClipboardNotificationAction.TextToBeCopied));
        }
    }

    //strongly typed window accessor
    public new Notification Window => (Notification)base.Window;

    /// <summary>
    /// Cancel is handled exactly like dismiss and reports false.
    /// </summary>
    [Action("OnCancelButtonClicked:")]
    private void OnCancelButtonClicked(NSButton sender)
    {
        OnDismissButtonClicked(sender);
    }

    [Action("OnDismissButtonClicked:")]
    private void OnDismissButtonClicked(NSButton sender)
    {
       _timer.Stop();
       Window.Close();
       WindowClosed.Invoke(this, false);
    }

    /// <summary>
    /// Only this button reports true to WindowClosed subscribers.
    /// </summary>
    [Action("OnYesButtonClicked:")]
    private void OnYesButtonClicked(NSButton sender)
    {
        _timer.Stop();
        Window.Close();
        WindowClosed.Invoke(this, true);
    }

    private void ReleaseDesignerOutlets()
    {
        if (BodyStackView != null) {
            BodyStackView.Dispose ();
            BodyStackView = null;
        }
    }

}
