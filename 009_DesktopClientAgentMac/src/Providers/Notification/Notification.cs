/*
 * Floating notification window. When it is created from a native handle it hides its title, title
 * bar and standard buttons and animates like an alert panel. After it is loaded from a nib it is
 * raised to floating level. SetToLeftUpperCorner places it against the top and right edges of the
 * main screen, leaving a padding.
 */
using AppKit;
using CoreGraphics;
using Foundation;

// ReSharper disable once CheckNamespace
namespace DesktopClient.Agent.Mac.Providers.Notification;

[Register("Notification")]
public class Notification : NSWindow
{
    private static readonly int Padding = 15;

    #region Constructors

    // Called when created from unmanaged code
    public Notification(ObjCRuntime.NativeHandle handle) : base(handle)
    {
        IsOpaque = false;
        TitlebarAppearsTransparent = true;
        TitleVisibility = NSWindowTitleVisibility.Hidden;
        ShowsToolbarButton = false;
        // A full-size content view lets the content extend under the transparent title bar.
        StyleMask = NSWindowStyle.Titled | NSWindowStyle.FullSizeContentView;

        // Each standard button is checked for null because StandardWindowButton can return none
        // for the current style.
        var closeButton = StandardWindowButton(NSWindowButton.CloseButton);
        if (closeButton != null)
        {
            closeButton.Hidden = true;
        }

        var fullScreenButton = StandardWindowButton(NSWindowButton.FullScreenButton);
        if (fullScreenButton != null)
        {
            fullScreenButton.Hidden = true;
        }

        var minimizeButton = StandardWindowButton(NSWindowButton.MiniaturizeButton);
        if (minimizeButton != null)
        {
            minimizeButton.Hidden = true;
        }

        var zoomButton = StandardWindowButton(NSWindowButton.ZoomButton);
        if (zoomButton != null)
        {
            zoomButton.Hidden = true;
        }

        AnimationBehavior = NSWindowAnimationBehavior.AlertPanel;
    }

    // Called when created directly from a XIB file
    [Export("initWithCoder:")]
    public Notification(NSCoder coder) : base(coder)
    {
    }

    #endregion

    public override void AwakeFromNib()
    {
        base.AwakeFromNib();
        // Always keep it on top
        Level = NSWindowLevel.Floating;
    }

    /// <summary>
    /// Example: with a main screen frame of (0, 0, 1440, 900) and a 300x100 window, the origin is
    /// (1440-300-15, 900-100-20-15) = (1125, 765). Cocoa's origin is at the bottom left, so this is
    /// near the top right, 20 extra points below the top.
    /// </summary>
    public void SetToLeftUpperCorner()
    {
        SetFrameOrigin(
            new CGPoint(
                NSScreen.MainScreen.Frame.Width - Frame.Width - (nfloat)Padding + NSScreen.MainScreen.Frame.X,
                NSScreen.MainScreen.Frame.Height - Frame.Height - (nfloat)20 - (nfloat)Padding + NSScreen.MainScreen.Frame.Y)
        );
    }

    private void ReleaseDesignerOutlets()
    {
    }
}
