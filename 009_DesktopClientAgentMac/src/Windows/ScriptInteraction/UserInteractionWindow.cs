/*
 * Declares an AppKit window class registered with the Objective-C runtime as UserInteractionWindow
 * that adds no behavior of its own. Each constructor only forwards to the matching NSWindow
 * constructor, so the window can be created in code, loaded from a nib, or wrapped around an
 * existing native handle.
 */
using AppKit;
using CoreGraphics;
using DesktopClient.Agent.Mac.Control;
using DesktopClient.Ipc.Client;
using Foundation;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Mac.Windows.ScriptInteraction;

[Register("UserInteractionWindow")]
public class UserInteractionWindow : NSWindow
{
    public UserInteractionWindow()
    {
    }

    public UserInteractionWindow(IntPtr handle) : base(handle)
    {
    }

    /// <summary>
    /// Exported as initWithCoder: so nib loading can instantiate this class.
    /// </summary>
    [Export("initWithCoder:")]
    public UserInteractionWindow(NSCoder coder) : base(coder)
    {
    }

    public UserInteractionWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation) : base(contentRect, aStyle, bufferingType, deferCreation)
    {
    }

    public UserInteractionWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen) : base(contentRect, aStyle, bufferingType, deferCreation, screen)
    {
    }

    protected UserInteractionWindow(NSObjectFlag t) : base(t)
    {
    }

    protected internal UserInteractionWindow(ObjCRuntime.NativeHandle handle) : base(handle)
    {
    }

    void ReleaseDesignerOutlets()
    {
    }
}
