/*
 * An empty AppKit window class registered with the Objective-C runtime so a storyboard or XIB
 * window can be backed by managed code.
 */
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using DesktopClient.Shared.Providers;

namespace DesktopClient.Agent.Mac.Windows.Fallback
{
	[Register ("FallbackWindow")]
	public class FallbackWindow : NSWindow
	{
		public FallbackWindow (ObjCRuntime.NativeHandle handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public FallbackWindow(NSCoder coder) : base(coder)
		{
		}

		private void ReleaseDesignerOutlets ()
		{
		}
	}
}
