/*
 * A scroll view registered for Objective-C as "RoundedView". Every constructor calls Initialize,
 * which has an empty body, so the view behaves like a plain NSScrollView.
 */
using CoreGraphics;

using Foundation;

using ObjCRuntime;

namespace DesktopClient.Agent.Mac.UiControls;

[Register("RoundedView")]
public class RoundedView : AppKit.NSScrollView {
    public RoundedView() {
        Initialize();
    }

    public RoundedView(NSCoder coder) : base(coder) {
        Initialize();
    }

    public RoundedView(CGRect frameRect) : base(frameRect) {
        Initialize();
    }

    protected RoundedView(NSObjectFlag t) : base(t) {
        Initialize();
    }

    protected internal RoundedView(NativeHandle handle) : base(handle) {
        Initialize();
    }

    void Initialize() {
    }
}
