/*
 * Backs the preset tables. PresetDataSource reports how many presets a sequence holds, and
 * PresetsTableDelegate builds one checkbox per row, whose clicks toggle the preset's Selected
 * flag.
 */
using AppKit;
using DesktopClient.Agent.Library.ViewModels;

namespace DesktopClient.Agent.Mac.Windows.UploadDrivers.Tables;

public class PresetDataSource : NSTableViewDataSource
{
    public IEnumerable<PresetViewModel> Data { get; }

    public PresetDataSource(IEnumerable<PresetViewModel> data)
    {
        Data = data;
    }

    public override nint GetRowCount(NSTableView tableView)
    {
        // Count enumerates Data again on every call.
        return Data.Count();
    }
}

public class PresetsTableDelegate : NSTableViewDelegate
{
    readonly PresetDataSource _dataSource;

    public PresetsTableDelegate(PresetDataSource dataSource)
    {
        _dataSource = dataSource;
    }

    public override bool ShouldSelectRow(NSTableView tableView, nint row)
    {
        return true;
    }

    public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
    {
        // ElementAt walks the sequence up to the requested row on every call.
        var item = _dataSource.Data.ElementAt((int) row);

        NSButton checkbox = NSButton.CreateCheckbox(item.Name, OnChecked);
        checkbox.State = item.Selected ? NSCellStateValue.On : NSCellStateValue.Off;

        return checkbox;

        void OnChecked()
        {
            // Toggles the model instead of reading the checkbox; the two stay in step because the
            // checkbox starts from item.Selected.
            item.Selected = !item.Selected;;
        }
    }
}
