/*
 * Keeps an accounts table and the box around it in step with the state view model. On construction
 * and on each AccountsUpdated event, it builds a new data source and delegate from the current
 * credit and quota balances and resizes the box for the row count. Dispose removes the event
 * handler, after which updates stop.
 */
using System;
using System.Linq;
using AppKit;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Mac.ViewModels;
using StateViewModel = DesktopClient.Agent.Mac.ViewModels.StateViewModel;

namespace DesktopClient.Agent.Mac.Windows.Tables
{
    internal sealed class BalanceViewController: IDisposable
    {
        private readonly NSTableView _tableView;
        private readonly NSBox _accountsDetailsBox;
        private readonly StateViewModel _stateViewModel;

        public BalanceViewController(NSTableView tableView, NSBox accountsDetailsBox, StateViewModel stateViewModel)
        {
            _tableView = tableView;
            _accountsDetailsBox = accountsDetailsBox;
            _stateViewModel = stateViewModel;
            _stateViewModel.AccountsUpdated += OnAccountsUpdated;
            UpdateTable();
        }

        private void OnAccountsUpdated(object? sender, EventArgs e)
        {
            UpdateTable();           
        }

        private void UpdateTable()
        {
            var datasource = new BalanceListDataSource(_stateViewModel.CreditBalances, _stateViewModel.QuotaBalances);
            _tableView.DataSource = datasource;
            // Passing false makes the delegate refuse selection changes.
            _tableView.Delegate = new BalanceListTableDelegate(datasource, false);
            AdjustWindowSize(datasource.Data.Count);
        }

        private void AdjustWindowSize(int rowCount)
        {
            // The box must carry a constraint with the identifier AccountsBoxHeight, because First
            // throws when none matches.
            var boxHeightConstraint = _accountsDetailsBox.Constraints.First(x => x.Identifier == "AccountsBoxHeight");

            // 28 points per row, capped at 4 rows for each half of the list
            var firstHalfRows = Math.Min(rowCount / 2, 4);
            // For 3 rows, the halves are 1 and 2, giving 84 points. For 1 row, they are 0 and 1,
            // giving 28 + 2 = 30. From 16 rows upward, both halves are 4, giving 224 points.
            var secondHalfRows = Math.Min(rowCount - firstHalfRows, 4);

            // The ".. + 2" adds a small gap when there is only a single row
            boxHeightConstraint.Constant = (firstHalfRows * 28) + (secondHalfRows * 28) + (rowCount == 1 ? 2 : 0);
        }

        public void Dispose() 
        {
            _stateViewModel.AccountsUpdated -= OnAccountsUpdated;
        }
    }
}
