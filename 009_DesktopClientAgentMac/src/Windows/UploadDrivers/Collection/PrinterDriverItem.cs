/*
 * Registered NSView subclass with no behavior of its own. It only forwards the usual AppKit
 * constructors, including those used for nib decoding and native handles.
 */
using AppKit;
using Foundation;

namespace DesktopClient.Agent.Mac.Windows.UploadDrivers.Collection
{
    [Register ("PrinterDriverItem")]
    public class PrinterDriverItem : NSView
    {
        public PrinterDriverItem ()
        {
        }

        public PrinterDriverItem (NSCoder coder) : base (coder)
        {
        }

        public PrinterDriverItem (CoreGraphics.CGRect frameRect) : base (frameRect)
        {
        }

        protected PrinterDriverItem (NSObjectFlag t) : base (t)
        {
        }

        protected internal PrinterDriverItem (ObjCRuntime.NativeHandle handle) : base (handle)
        {
        }
    }
}
