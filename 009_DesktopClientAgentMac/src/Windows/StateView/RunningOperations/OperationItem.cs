/*
 * Declares an NSView subclass registered as OperationItem for nib loading. Its constructors only
 * pass their arguments to NSView, so all layout and drawing come from the base view.
 */
using AppKit;
using Foundation;

namespace DesktopClient.Agent.Mac.Windows.StateView.RunningOperations
{
    [Register ("OperationItem")]
    public class OperationItem : NSView
    {
        public OperationItem () {
        }

        public OperationItem (Foundation.NSCoder coder) : base (coder) {
        }

        public OperationItem (CoreGraphics.CGRect frameRect) : base (frameRect) {
        }

        protected OperationItem (Foundation.NSObjectFlag t) : base (t) {
        }

        protected internal OperationItem (ObjCRuntime.NativeHandle handle) : base (handle) {
        }
    }
}
