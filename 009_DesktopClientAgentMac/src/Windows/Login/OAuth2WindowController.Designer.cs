// WARNING
//
// This file has been generated automatically by Visual Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System.CodeDom.Compiler;

namespace DesktopClient.Agent.Mac.Windows.Login
{
	partial class OAuth2WindowController
	{
		[Outlet]
		AppKit.NSTextField ErrorLabel { get; set; }

		[Outlet]
		WebKit.WKWebView WebView { get; set; }

		[Action ("RefreshButtonClicked:")]
		partial void RefreshButtonClicked (AppKit.NSButton sender);
		
		void ReleaseDesignerOutlets ()
		{
			if (WebView != null) {
				WebView.Dispose ();
				WebView = null;
			}

			if (ErrorLabel != null) {
				ErrorLabel.Dispose ();
				ErrorLabel = null;
			}
		}
	}
}
