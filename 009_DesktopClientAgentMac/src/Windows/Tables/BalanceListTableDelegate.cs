/*
 * Builds the rows of a balance table. BalanceListDataSource flattens the credit balances, then
 * each quota balance followed by its sub-items, into one Data list. BalanceListTableDelegate turns
 * the entry at each row index of that same list into a stack of text fields, so the data source
 * must exist before the delegate and Data must not change while the table shows it. Credit rows
 * get a bold name and a large balance, quota rows show only their name, and other balances are
 * indented and carry an info button with their tooltip. Alternate rows are tinted gray.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreAnimation;
using DesktopClient.Agent.Library.ViewModels;

namespace DesktopClient.Agent.Mac.Windows.Tables
{
    public class BalanceListDataSource : NSTableViewDataSource
    {
        /// <summary>
        /// Both sequences are enumerated only by RefreshAccountsList, which runs once in the
        /// constructor, so later changes to them do not reach Data.
        /// </summary>
        private readonly IEnumerable<BalanceViewModel> _creditAccounts;
        private readonly IEnumerable<BalanceViewModel> _quotaAccounts;

        public BalanceListDataSource(
            IEnumerable<BalanceViewModel> creditAccounts,
            IEnumerable<BalanceViewModel> quotaAccounts)
        {
            _creditAccounts = creditAccounts;
            _quotaAccounts = quotaAccounts;
            // Data must be created before RefreshAccountsList, which clears and fills it.
            Data = new List<BalanceViewModel>();
            RefreshAccountsList();
        }

        private void RefreshAccountsList()
        {
            Data.Clear();

            foreach (var account in _creditAccounts)
            {
                Data.Add(account);
            }

            // Each quota is followed directly by its sub-items: credits A and B plus quota Q with
            // sub-items s1 and s2 give the rows A, B, Q, s1, s2.
            foreach (var account in _quotaAccounts)
            {
                Data.Add(account);

                // Every item of the quota sequence must be a QuotaBalanceViewModel, since a failed
                // as-cast yields null and reading SubItems then throws.
                foreach (var subBalance in (account as QuotaBalanceViewModel)!.SubItems)
                {
                    Data.Add(subBalance);
                }
            }
        }

        /// <summary>
        /// Shared with BalanceListTableDelegate, which indexes it directly by table row.
        /// </summary>
        public List<BalanceViewModel> Data { get; }

        public override nint GetRowCount(NSTableView tableView) => Data.Count;
    }

    public class BalanceListTableDelegate: NSTableViewDelegate
    {
        private const string Separator = "";
        /// <summary>
        /// Set as the Identifier of every text field this delegate creates.
        /// </summary>
        private const string CellIdentifier = "ProdCell";
        private readonly BalanceListDataSource _dataSource;
        /// <summary>
        /// Returned by SelectionShouldChange, so false keeps the user from changing the selection.
        /// </summary>
        private readonly bool _allowSelection;

        public BalanceListTableDelegate(BalanceListDataSource datasource, bool allowSelection)
        {
            _dataSource = datasource;
            _allowSelection = allowSelection;
        }

        public override NSView? GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // Matches odd zero-based rows, that is the second, fourth and later rows: row 1 gives
            // (1 + 1) % 2 == 0.
            if ((row + 1) % 2 == 0)
            {
                // Passing false asks for an existing row view without making one.
                var rowView = tableView.GetRowView(row, false);
                rowView!.BackgroundColor = NSColor.Gray.ColorWithAlphaComponent(0.2f);
                rowView.WantsLayer = true;

                // The rounding is checked only inside the tinted branch, so it applies only when
                // the row count is even: with 4 rows, row 3 is rounded, but with 5 rows, row 4 is
                // not tinted and gets no rounding.
                if (row + 1 == _dataSource.Data.Count)
                {
                    rowView.Layer!.ShadowRadius = 8;
                    rowView.Layer.CornerRadius = 8;
                    // Only the two MaxY corners are rounded.
                    rowView.Layer.MaskedCorners = CACornerMask.MinXMaxYCorner | CACornerMask.MaxXMaxYCorner;
                }
            }

            // Data holds BalanceViewModel, so the credit and quota subtypes must be tested before
            // the general case, which would otherwise match them too.
            if (_dataSource.Data[(int)row] is CreditBalanceViewModel creditBalance)
            {
                return CreateBalanceView(creditBalance, true);
            }
            if (_dataSource.Data[(int)row] is QuotaBalanceViewModel quotaBalanceViewModel)
            {
                return CreateQuotaBalanceView(quotaBalanceViewModel);
            }
            if (_dataSource.Data[(int)row] is BalanceViewModel balance)
            {
                return CreateBalanceView(balance);
            }
            
            throw new ArgumentException(
                $"Unknown balance view model type | type={_dataSource.Data[(int)row].GetType()}");
        }

        public override bool SelectionShouldChange(NSTableView tableView) => _allowSelection;

        /// <summary>
        /// Lays out one horizontal row: name, separator, an info button for non-credit rows, then
        /// the balance. Name must not be empty, because its first character is read and
        /// upper-cased, so "cash" shows as "Cash".
        /// </summary>
        private NSStackView CreateBalanceView(BalanceViewModel balanceViewModel, bool isCredit)
        {
            var balanceStack = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Distribution = NSStackViewDistribution.Fill,
                Spacing = 2
            };

            balanceStack.AddArrangedSubview(CreateNameTextField(Char.ToUpper(balanceViewModel.Name[0]) + balanceViewModel.Name.Substring(1),isCredit));

            // The separator gets compression resistance 1, so it is the first element to shrink
            // when the row is too narrow.
            var separator = CreateTextField(Separator);
            separator.SetContentCompressionResistancePriority(1, NSLayoutConstraintOrientation.Horizontal);
            balanceStack.AddArrangedSubview(separator);

            // The balance is bold, 13 points, and red whenever IsBalancePositive is false.
            var balanceTextField = CreateBalaceTextField(balanceViewModel.Balance, !balanceViewModel.IsBalancePositive);
            if (!isCredit)
            {
                var balanceButton = new NSButton()
                {
                    IgnoresMultiClick = true,
                    BezelStyle = NSBezelStyle.Circular,
                };
                balanceButton.SetButtonType(NSButtonType.Toggle);
                balanceButton.Title = "i";
                balanceButton.ControlSize = NSControlSize.Mini;
                balanceButton.State = NSCellStateValue.On;
                balanceButton.ToolTip = balanceViewModel.Tooltip;
                balanceButton.AllowsExpansionToolTips = true;
                // The disabled toggle only shows the tooltip marker. ImageDimsWhenDisabled is
                // cleared so that disabling does not dim its image.
                balanceButton.Enabled = false;

                if (balanceButton.Cell != null)
                {
                    balanceButton.Cell.ImageDimsWhenDisabled = false;
                }
                balanceButton.UpdateLayer();
                balanceStack.AddArrangedSubview(balanceButton);
            }

            balanceStack.AddArrangedSubview(balanceTextField);
            
            return balanceStack;
        }

        /// <summary>
        /// Wraps the plain row in a vertical stack with a 10-point leading inset, which indents
        /// these rows relative to credit and quota rows.
        /// </summary>
        private NSStackView CreateBalanceView(BalanceViewModel balanceViewModel)
        {
            var balanceStack = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Distribution = NSStackViewDistribution.Fill,
                Spacing = 2
            };
            
            var balanceView = CreateBalanceView(balanceViewModel, false);
            // Turned off so the explicit anchor constraints below do not conflict with constraints
            // made from the autoresizing mask.
            balanceView.TranslatesAutoresizingMaskIntoConstraints = false;
            balanceStack.AddArrangedSubview(balanceView);
            
            balanceView.LeadingAnchor.ConstraintEqualTo(balanceStack.LeadingAnchor, 10).Active = true;
            balanceView.TrailingAnchor.ConstraintEqualTo(balanceStack.TrailingAnchor, 0).Active = true;

            return balanceStack;
        }

        /// <summary>
        /// Quota rows show only their bold name. Character wrapping and a compression resistance of
        /// 1 make a long name wrap or shrink instead of widening the row.
        /// </summary>
        private NSStackView CreateQuotaBalanceView(QuotaBalanceViewModel quotaBalanceViewModel)
        {
            var balanceStack = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Distribution = NSStackViewDistribution.Fill,
                Spacing = 2
            };
            var balanceStackInner = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Distribution = NSStackViewDistribution.Fill,
                Spacing = 2
            };
            var nameTextField = CreateNameTextField(quotaBalanceViewModel.Name, true);
            nameTextField.LineBreakMode = NSLineBreakMode.CharWrapping;
            nameTextField.SetContentCompressionResistancePriority(1, NSLayoutConstraintOrientation.Horizontal);
            balanceStackInner.AddArrangedSubview(nameTextField);
            balanceStackInner.TranslatesAutoresizingMaskIntoConstraints = false;
            balanceStack.AddArrangedSubview(balanceStackInner);
            balanceStackInner.LeadingAnchor.ConstraintEqualTo(balanceStack.LeadingAnchor, 0).Active = true;
            balanceStackInner.TrailingAnchor.ConstraintEqualTo(balanceStack.TrailingAnchor, 0).Active = true;
            return balanceStack;
        }

        private static NSTextField CreateNameTextField(string stringValue, bool isBold) =>
            CreateTextField(stringValue, isBold);

        private static NSTextField CreateBalaceTextField(string stringValue, bool isRed) =>
            CreateTextField(stringValue, true, true, isRed);

        /// <summary>
        /// Makes a borderless, clear, non-editable, non-selectable label that clips its text, using
        /// 13 points when isBig and 11 points otherwise.
        /// </summary>
        private static NSTextField CreateTextField(string stringValue, bool isBold = false, bool isBig = false, bool isRed = false)
        {
            var textField = new NSTextField
            {
                Identifier = CellIdentifier,
                TextColor = isRed ? NSColor.Red : NSColor.Text,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Selectable = false,
                Editable = false,
                LineBreakMode = NSLineBreakMode.Clipping,
                StringValue = stringValue
            };

            var fontSize = isBig ? 13 : 11;
            if (isBold)
            {
                textField.Font = NSFont.BoldSystemFontOfSize(fontSize);
            }
            else
            {
                textField.Font = NSFont.SystemFontOfSize(fontSize);
            }

            return textField;
        }
    }
}
