/*
 * Adapts a platform-independent list source to an AppKit table data source. It exposes that
 * source's data and update event, and reports its item count as the table row count.
 */
using System;
using AppKit;
using DesktopClient.Agent.Library.Collections;
using DesktopClient.Agent.Library.Sources;

namespace DesktopClient.Agent.Mac.Control;

public abstract class ListDataSource<T, SearchArguments> : NSTableViewDataSource
{
    private readonly DesktopClient.Agent.Library.Sources.ListDataSource<T, SearchArguments> _listDataSource;

    /// <summary>
    /// The accessors forward directly to the wrapped source, so handlers are stored there and not
    /// on this object.
    /// </summary>
    public event EventHandler DataUpdated
    {
        add { _listDataSource.DataUpdated += value; }
        remove { _listDataSource.DataUpdated -= value; }
    }

    public UiRangeObservableCollection<T> Data => _listDataSource.Data;

    protected ListDataSource(Library.Sources.ListDataSource<T, SearchArguments> listDataSource)
    {
        _listDataSource = listDataSource;
    }

    public override nint GetRowCount(NSTableView tableView)
    {
        // The row count follows the shared collection live, so the table must be reloaded after
        // that collection changes.
        return Data.Count;
    }
}
