/*
 * NSWindow subclass registered by name so the capture-drivers nib can create it. It adds only the
 * constructors AppKit uses for native handles and decoding.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace DesktopClient.Agent.Mac.Windows.UploadDrivers;

[Register ("CaptureDriversWindow")]
public class CaptureDriversWindow : NSWindow
{
    public CaptureDriversWindow(ObjCRuntime.NativeHandle handle) : base(handle) {
    }

    [Export("initWithCoder:")]
    public CaptureDriversWindow (NSCoder coder) : base (coder)
    {

    }

    void ReleaseDesignerOutlets ()
    {
    }
}
