/*
 * A generic base for popover view controllers that exposes a view model as the KVO-observable
 * Model property for bindings, plus an IsClosed flag. Both close methods set IsClosed on the main
 * thread. Close also removes the popover from the current menu bar icon, while
 * CloseWithoutUserInteraction only marks the controller closed.
 */
using AppKit;

using DesktopClient.Agent.Mac.Control;
using DesktopClient.Agent.Mac.ViewModels;

using Foundation;

namespace DesktopClient.Agent.Mac.UiControls;

public abstract class NSPopoverViewController<T> : NSViewController where T : NSObject, IViewModel {
    private T? _model;
    [Export("Model")]
    public T? Model {
        get => _model;
        protected set {
            WillChangeValue("Model");
            _model = value;
            DidChangeValue("Model");
        }
    }

    public bool IsClosed { get; private set; }

    public void CloseWithoutUserInteraction() {
        NSRunningApplication.CurrentApplication.InvokeOnMainThread(() => IsClosed = true);
    }

    private protected NSPopoverViewController() { }
    private protected NSPopoverViewController(NSCoder coder) : base(coder) { }
    private protected NSPopoverViewController(string nibNameOrNull, NSBundle nibBundleOrNull) : base(nibNameOrNull, nibBundleOrNull) { }
    private protected NSPopoverViewController(NSObjectFlag t) : base(t) { }
    private protected NSPopoverViewController(nint handle) : base(handle) { }
    protected virtual void Close() {
        NSRunningApplication.CurrentApplication.InvokeOnMainThread(() => {
            IsClosed = true;
            MenuBarIcon.CurrentMenuBarIcon.RemovePopover();
        });
    }
}
