/*
 * Controls the printer table in the fallback window. A row can be selected only when its printer
 * is active, and each row gets a PrinterView bound to a fresh Mac printer view model. The delegate
 * watches the selected printer and clears the table's selection if that printer stops being
 * active. The property subscription moves with the selection and is removed on disposal.
 */
using System;
using System.Linq;
using AppKit;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Mac.Control;
using DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;
using Foundation;

namespace DesktopClient.Agent.Mac.Windows.Fallback.Tables;

public class PrinterListTableDelegate : ListTableDelegate<PrinterViewModel, string>
{
    private PrinterViewModel _selectedPrinter;
    private readonly LocalizationsPrinterViewModel _localizations;

    public PrinterListTableDelegate(NSTableView tableView, LocalizationsPrinterViewModel localizations, ListDataSource<PrinterViewModel, string> dataSource, Action<PrinterViewModel> onPrinterSelected) : base(tableView, dataSource, onPrinterSelected, true)
    {
        _localizations = localizations;
    }
    public override bool ShouldSelectRow(NSTableView tableView, nint row)
    {
        // ElementAtOrDefault returns null for an out-of-range row such as -1, and that row is
        // refused.
        var printer = DataSource.Data.ElementAtOrDefault((int)row);
        if (printer is null)
        {
            return false;
        }

        return printer.IsActive;
    }
    
    public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
    {
        // Indexes directly, so the row is expected to be in range.
        var item = DataSource.Data[(int)row];
        // The cell comes from the table's "PrinterViewColumn" template; if that does not produce a
        // PrinterView, the next line throws.
        var cellView = tableView.MakeView("PrinterViewColumn", this) as PrinterView;
        var viewModel = new Mac.ViewModels.PrinterViewModel(item, _localizations);
        cellView!.Model = viewModel;

        return cellView;
    }
    
    public override void SelectionDidChange(NSNotification notification)
    {
        base.SelectionDidChange(notification);

        // Unhooks the previous printer before switching, so only one printer is ever observed.
        if (_selectedPrinter != null)
        {
            _selectedPrinter.PropertyChanged -= OnPrinterPropertyChanged;
        }

        // With nothing selected, SelectedRow is -1, which yields null, and nothing is observed.
        _selectedPrinter = DataSource.Data.ElementAtOrDefault((int)TableView.SelectedRow);
        if (_selectedPrinter != null)
        {
            _selectedPrinter.PropertyChanged += OnPrinterPropertyChanged;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (_selectedPrinter != null)
        {
            _selectedPrinter.PropertyChanged -= OnPrinterPropertyChanged;
        }
        
        base.Dispose(disposing);
    }

    private void OnPrinterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PrinterViewModel.IsActive) && !_selectedPrinter.IsActive)
        {
            // The change may arrive off the main thread, so AppKit is called on the main thread;
            // the resulting selection change unhooks this printer and leaves the field null.
            InvokeOnMainThread(() => { TableView.DeselectAll(this); });
        }
    }
}
