/*
 * A button that copies the Enabled state of another control whenever it gets a KVO notification
 * for the "Enabled" key path. It ignores every other key path and does not call the base
 * ObserveValue.
 */
using AppKit;

using CoreGraphics;

using Foundation;

using ObjCRuntime;

namespace DesktopClient.Agent.Mac.UiControls;

public class NSStateListeningButton : NSButton {
    private const string enabledProp = "Enabled";
    public NSStateListeningButton() { }
    public NSStateListeningButton(NSCoder coder) : base(coder) { }
    public NSStateListeningButton(CGRect frameRect) : base(frameRect) { }
    protected NSStateListeningButton(NSObjectFlag t) : base(t) { }
    protected internal NSStateListeningButton(nint handle) : base(handle) { }

    public override void ObserveValue(NSString? keyPath, NSObject? ofObject, NSDictionary? change, nint context) {
        if (((string?)keyPath) == enabledProp) {
            Enabled = (ofObject as NSControl)!.Enabled;
        }
    }
}
