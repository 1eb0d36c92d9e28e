/*
 * Searchable list of printer view models held entirely in memory. The constructor keeps the full
 * list in AllPrinters and builds a searcher whose query filters that list locally, ignoring the
 * limit argument. It then starts initialization without awaiting it. Results flow back through the
 * base class into Data.
 */
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.ViewModels;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.Sources;

public class PrinterDataSource : ListDataSource<PrinterViewModel, string>
{
    public List<PrinterViewModel> AllPrinters { get; }

    public PrinterDataSource(
        ILogger logger,
        IUiThreadProvider uiThreadProvider,
        List<PrinterViewModel> printers)
        : base(logger, uiThreadProvider, printers)
    {
        AllPrinters = printers;

        Searcher = new(logger, (limit, searchText) => Task.FromResult(SearchPrinter(searchText)));

        InitializeAsync();
    }

    private List<PrinterViewModel> SearchPrinter(string searchText)
    {
        // Case-insensitive substring match on each printer's ToString text; for example "lab"
        // matches "Lab-2". An empty search text matches every printer.
        return AllPrinters.Where(printer => printer.ToString().Contains(searchText, StringComparison.InvariantCultureIgnoreCase)).ToList();
    }
    protected override Task InitializeDataAsync()
    {
        return Task.CompletedTask;
    }
}
