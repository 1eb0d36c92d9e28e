// WARNING
//
// This file has been generated automatically by Visual Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using AppKit;
using Foundation;
using System.CodeDom.Compiler;

namespace DesktopClient.Agent.Mac.Windows.JobInteraction
{
	partial class JobNotificationWindowController
	{
		[Outlet]
		NSTableView AccountTableView { get; set; }

		[Outlet]
		NSCollectionView JobsCollection { get; set; }

		[Outlet]
		NSGridCell ProjectAccountsGridCell { get; set; }

		[Outlet]
		NSStackView ProjectAccountsStackView { get; set; }

		[Outlet]
		NSStackView ProjectStackView { get; set; }

		[Outlet]
		NSTableView ProjectTableView { get; set; }

		[Outlet]
		NSSearchField SearchField { get; set; }

		[Outlet]
		NSButton SelectAllCheckbox { get; set; }

		[Action ("DeleteButtonClick:")]
		[GeneratedCode ("iOS Designer", "1.0")]
		partial void DeleteButtonClick (Foundation.NSObject sender);

		[Action ("PrintButtonClicked:")]
		[GeneratedCode ("iOS Designer", "1.0")]
		partial void PrintButtonClicked (Foundation.NSObject sender);

		[Action ("SelectAllClicked:")]
		partial void SelectAllClicked (NSButton sender);
		
		private void ReleaseDesignerOutlets ()
		{
			if (AccountTableView != null) {
				AccountTableView.Dispose ();
				AccountTableView = null;
			}

			if (JobsCollection != null) {
				JobsCollection.Dispose ();
				JobsCollection = null;
			}

			if (ProjectAccountsGridCell != null) {
				ProjectAccountsGridCell.Dispose ();
				ProjectAccountsGridCell = null;
			}

			if (ProjectAccountsStackView != null) {
				ProjectAccountsStackView.Dispose ();
				ProjectAccountsStackView = null;
			}

			if (ProjectStackView != null) {
				ProjectStackView.Dispose ();
				ProjectStackView = null;
			}

			if (ProjectTableView != null) {
				ProjectTableView.Dispose ();
				ProjectTableView = null;
			}

			if (SearchField != null) {
				SearchField.Dispose ();
				SearchField = null;
			}

			if (SelectAllCheckbox != null) {
				SelectAllCheckbox.Dispose ();
				SelectAllCheckbox = null;
			}
		}
	}
}
