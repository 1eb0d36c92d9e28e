/*
 * Base table delegate that connects a table view to a ListDataSource. When the data updates, it
 * reloads the table on the main thread. An empty list, or the allowEmptySelection option, clears
 * the selection first. A selection change passes the selected item, or the default value when
 * nothing is selected, to the callback. Every row is drawn with a GrayRowView.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using DesktopClient.Agent.Mac.UiControls;

namespace DesktopClient.Agent.Mac.Control;

public abstract class ListTableDelegate<ItemType, SearchArguments> : NSTableViewDelegate
{
    protected readonly ListDataSource<ItemType, SearchArguments> DataSource;
    protected NSTableView TableView { get; private set; }
    private readonly Action<ItemType> _onItemSelected;
    private readonly bool _allowEmptySelection;

    protected ListTableDelegate(NSTableView tableView, ListDataSource<ItemType, SearchArguments> dataSource, Action<ItemType> onItemSelected = null, bool allowEmptySelection = false)
    {
        TableView = tableView;
        DataSource = dataSource;
        DataSource.DataUpdated += OnRequestReload;
        _onItemSelected = onItemSelected;
        _allowEmptySelection = allowEmptySelection;
    }

    private void OnRequestReload(object sender, EventArgs e)
    {
        // Table changes are made on the main thread, whichever thread raised DataUpdated.
        InvokeOnMainThread(() =>
        {
            // Empty selection is turned on before DeselectAll, because a table that forbids empty
            // selection keeps a row selected.
            if (DataSource.Data.Count == 0 || _allowEmptySelection)
            {
                TableView.AllowsEmptySelection = true;
                TableView.DeselectAll(this);
            }
            TableView.ReloadData();
        });
    }

    public override void SelectionDidChange(NSNotification notification)
    {
        // After the first real selection, empty selection is turned off again unless the caller
        // allowed it, so the user cannot clear the selection by clicking.
        if (TableView.SelectedRow >= 0 && _allowEmptySelection == false && TableView.AllowsEmptySelection)
        {
            TableView.AllowsEmptySelection = false;
        }
        // When nothing is selected, SelectedRow is -1. ElementAtOrDefault then returns the default
        // value, so the callback gets null for reference item types.
        var selectedRow = (int)TableView.SelectedRow;
        _onItemSelected?.Invoke(DataSource.Data.ElementAtOrDefault(selectedRow));
    }

    public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
    {
        return new GrayRowView();
    }

    protected override void Dispose(bool disposing)
    {
        // The handler is removed from the shared source. Otherwise the source would keep this
        // delegate alive and call into it after disposal.
        DataSource.DataUpdated -= OnRequestReload;
        base.Dispose(disposing);
    }
}
