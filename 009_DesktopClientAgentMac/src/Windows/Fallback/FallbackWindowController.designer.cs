using AppKit;
using DesktopClient.Agent.Mac.Control.CustomViews;
using DesktopClient.Agent.Mac.UiControls.Buttons;
using Foundation;
using ObjCRuntime;

namespace DesktopClient.Agent.Mac.Windows.Fallback;

partial class FallbackWindowController
{
	[Action ("DeleteClicked:")]
	partial void DeleteClicked(NSObject sender);

	[Action ("PrinterSearch:")]
	partial void PrinterSearch(NSSearchField sender);

	[Action ("PrintNowClicked:")]
	partial void PrintNowClicked(NSObject sender);

	[Action ("PullPrintClicked:")]
	partial void PullPrintClicked(NSObject sender);

	private void ReleaseDesignerOutlets()
	{
		if (JobInfoView != null) {
			JobInfoView.Dispose ();
			JobInfoView = null;
		}

		if (PrintersTableView != null) {
			PrintersTableView.Dispose ();
			PrintersTableView = null;
		}
            
		if (PullPrintComboButton != null) {
			PullPrintComboButton.Dispose ();
			PullPrintComboButton = null;
		}
	}
}

partial class FallbackWindowController
{
	[Outlet]
	JobInfoView JobInfoView { get; set; }

	[Outlet]
	NSTableView PrintersTableView { get; set; }

	[Outlet]
	DsfComboButton PullPrintComboButton { get; set; }
}
