/*
 * An empty NSView subclass registered as "JobItem" that serves as the root view type of a job
 * cell. Its constructors only forward to the matching NSView constructors for code, XIB, frame and
 * native-handle creation.
 */
using AppKit;
using Foundation;

namespace DesktopClient.Agent.Mac.Windows.JobInteraction.Collection
{
    [Register ("JobItem")]
    public class JobItem : NSView
    {
        #region Constructors

        public JobItem() 
        {
        }
        
        // Called when created directly from a XIB file
        public JobItem(NSCoder coder) : base(coder)
        {
        }
        
        public JobItem(CoreGraphics.CGRect frameRect)
            : base(frameRect)
        {
        }

        protected JobItem(NSObjectFlag t)
            : base(t)
        {
        }

        protected internal JobItem(ObjCRuntime.NativeHandle handle)
            : base(handle)
        {
        }

        #endregion
    }
}
