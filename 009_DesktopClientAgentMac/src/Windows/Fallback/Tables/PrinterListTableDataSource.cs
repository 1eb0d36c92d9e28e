/*
 * Adapts the shared printer source to the list data source base so the fallback window's table can
 * read rows from it.
 */
using AppKit;
using DesktopClient.Agent.Library.Sources;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Mac.Control;
using Foundation;

namespace DesktopClient.Agent.Mac.Windows.Fallback.Tables;

public class PrinterListTableDataSource : Control.ListDataSource<PrinterViewModel, string>
{
    public PrinterListTableDataSource(PrinterDataSource dataSource) : base(dataSource)
    {
    }
}
