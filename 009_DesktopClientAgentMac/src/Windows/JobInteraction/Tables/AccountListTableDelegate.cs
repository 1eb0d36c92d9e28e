/*
 * Table delegate for the account list. It builds or reuses a two-line cell showing an account's
 * name and balance. Accounts whose limit is reached are drawn disabled and cannot be selected.
 * Selecting a row reports the account through the callback passed to the base delegate.
 */
using Foundation;
using AppKit;
using System;
using DesktopClient.Agent.Mac.Control;
using DesktopClient.Agent.Library.ViewModels;

namespace DesktopClient.Agent.Mac.Windows.JobInteraction.Tables
{
	public class AccountListTableDelegate : ListTableDelegate<AccountViewModel, string>
	{
		/// <summary>
		/// Reuse identifier shared by the cell stack view and both of its text fields.
		/// </summary>
		private const string CellIdentifier = "ProdCell";

		public AccountListTableDelegate(NSTableView tableView, AccountListDataSource dataSource, Action<AccountViewModel> onAccountSelected)
			: base(tableView, dataSource, onAccountSelected, false)
		{
		}

		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// MakeView returns a recycled cell or null, and only a null result builds a new stack.
			var view = (NSStackView)tableView.MakeView(CellIdentifier, this);
			NSTextField nameTextField;
			NSTextField balanceTextField;

			if (view == null)
			{
				view = new NSStackView
				{
					Orientation = NSUserInterfaceLayoutOrientation.Vertical,
					Alignment = NSLayoutAttribute.Leading,
					Distribution = NSStackViewDistribution.Fill
				};

				nameTextField = new NSTextField
				{
					Identifier = CellIdentifier,
					BackgroundColor = NSColor.Clear,
					Bordered = false,
					Selectable = false,
					Editable = false,
					LineBreakMode = NSLineBreakMode.TruncatingTail,
					TextColor = NSColor.Label
				};

				balanceTextField = new NSTextField
				{
					Identifier = CellIdentifier,
					BackgroundColor = NSColor.Clear,
					Bordered = false,
					Selectable = false,
					Editable = false,
					LineBreakMode = NSLineBreakMode.TruncatingTail,
					TextColor = NSColor.SecondaryLabel
				};

				view.AddArrangedSubview(nameTextField);
				view.AddArrangedSubview(balanceTextField);
			}
			else
			{
				// A reused stack was built by the branch above, so subview 0 is the name field and
				// subview 1 is the balance field.
				nameTextField = (NSTextField)view.Subviews[0];
				balanceTextField = (NSTextField)view.Subviews[1];
			}

			var account = DataSource.Data[(int)row];
			// Both fields share one enabled state, false once the account's limit is reached.
			nameTextField.Enabled = balanceTextField.Enabled = !account.IsLimitReached;
			nameTextField.StringValue = account.Name;
			// A null or empty balance hides the second line. The value is still set to an empty
			// string, so a reused cell does not show an earlier row's balance.
			balanceTextField.Hidden = string.IsNullOrEmpty(account.Balance);
			balanceTextField.StringValue = account.Balance ?? string.Empty;

			// The tooltip is set only for enabled rows. A reused cell keeps whatever tooltip it
			// already had.
			if (nameTextField.Enabled)
			{
                nameTextField.ToolTip = nameTextField.StringValue;
			}

			return view;
		}

		public override bool ShouldSelectRow(NSTableView tableView, nint row)
		{
			// Rows of accounts at their limit are refused, matching the disabled look given in
			// GetViewForItem.
			return !DataSource.Data[(int)row].IsLimitReached;
		}
	}
}
