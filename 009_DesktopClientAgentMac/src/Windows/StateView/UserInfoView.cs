/*
 * An empty AppKit view registered with the Objective-C runtime, with only the handle and coder
 * constructors that native creation and unarchiving call.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace DesktopClient.Agent.Mac.Windows.StateView
{
    [Register("UserInfoView")]
    public class UserInfoView : NSView
    {
        public UserInfoView (NativeHandle handle) : base (handle)
        {
        }

        public UserInfoView(nint handle) : base((ObjCRuntime.NativeHandle)handle)
        {
        }

        [Export("initWithCoder:")]
        public UserInfoView (NSCoder coder) : base (coder)
        {
        }

        void ReleaseDesignerOutlets ()
        {
        }
    }
}
