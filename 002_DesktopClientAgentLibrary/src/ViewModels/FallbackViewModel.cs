/*
 * Holds the state for a printer-choice dialog for one local job. The user can search a printer
 * list, select a printer, and then print directly, pull print, or delete the job. Each action
 * stores its outcome in Result and raises InteractionFinished for the caller to read. In the
 * background, an availability checker reports each printer's status, and that status is copied
 * into the matching printer view model on the UI thread, which controls whether printing is
 * allowed. Dispose must be called to unsubscribe from and dispose the checker.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.Fallback;
using DesktopClient.Agent.Library.Sources;
using DesktopClient.Shared.Models.Services.LocalJob;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi.Models;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.ViewModels;

public class FallbackViewModel : NotifyPropertyModel, IDisposable
{
    #region Event Handler

    public event EventHandler InteractionFinished;

    #endregion

    #region Properties
    
    #region Commands
    
    // ReSharper disable once PossibleInterfaceMemberAmbiguity
    public ICommand PrinterSearchCommand => new RelayCommand<string>(SearchPrinter);

    // ReSharper disable once PossibleInterfaceMemberAmbiguity
    public ICommand PrintNowCommand => new RelayCommand(PrintNow);

    // ReSharper disable once PossibleInterfaceMemberAmbiguity
    public ICommand PullPrintCommand => new RelayCommand(PullPrint);

    // ReSharper disable once PossibleInterfaceMemberAmbiguity
    public ICommand DeleteJobCommand => new RelayCommand(DeleteJob);
    
    #endregion

    public PrinterDataSource PrinterListDataSource { get; }

    public string JobDetails { get; }
    
    public string JobName { get; }
    
    public JobViewModel Job { get; }

    private PrinterViewModel _selectedPrinter;
    public PrinterViewModel SelectedPrinter
    {
        get => _selectedPrinter;
        set
        {
            // DropDownButtonVisible depends on the selected printer too, so it is announced
            // separately after the selection changes.
            SetValue(ref _selectedPrinter, value, nameof(SelectedPrinter), nameof(PrintButtonEnabled));
            OnPropertyChangingChanged(nameof(DropDownButtonVisible));
        }
    }

    /// <summary>
    /// False when nothing is selected or the selected printer has not been reported active.
    /// </summary>
    public bool PrintButtonEnabled => SelectedPrinter is { IsActive: true };

    /// <summary>
    /// With a selection, this follows that printer's PullPrintSupport. Without one, it is true if
    /// any listed printer supports pull print: for printers with support false and true and nothing
    /// selected, the result is true.
    /// </summary>
    public bool DropDownButtonVisible => 
        SelectedPrinter?.PullPrintSupport ?? PrinterListDataSource.AllPrinters.Exists(printer => printer.PullPrintSupport);
    
    /// <summary>
    /// Starts as Closed, so a dialog dismissed without any command reports Closed.
    /// </summary>
    public GetFallbackPrinterResponse Result { get; private set; } = new()
    {
        Result = GetFallbackPrinterResult.Closed
    };

    #endregion

    #region Constructors

    public FallbackViewModel() { }
    
    public FallbackViewModel(
        ILogger<FallbackViewModel> logger,
        ITranslationProvider translationProvider,
        IUiThreadProvider uiThreadProvider,
        IEnumerable<Printer> printers,
        LocalJob job)
    {
        _translationProvider = translationProvider;
        _uiThreadProvider = uiThreadProvider;
        // Wraps each printer in a view model sharing the translation provider, and materialises
        // the list once for the data source.
        PrinterListDataSource = new PrinterDataSource(logger, uiThreadProvider, printers.Select(printer => new PrinterViewModel(printer, _translationProvider)).ToList());
        Job = new JobViewModel(job);
        JobName = job.Name;
        
        // The checker works on the raw printer models, and its results are matched back to view
        // models by id.
        _printerChecker = new PrinterAvailabilityChecker(printers, TimeSpan.FromSeconds(3));
        _printerChecker.PrinterAvailabilityChecked += OnPrinterAvailabilityChecked;
        // Started only after the handler is attached, so results raised from the start reach this
        // view model.
        _printerChecker.Start();
    }

    private void OnPrinterAvailabilityChecked(object sender, KeyValuePair<int, bool> e)
    {
        // Posted through the UI thread provider so IsActive changes on the UI thread. Results
        // whose id matches no listed printer are ignored.
        _uiThreadProvider.InvokeAsync(
            ()
                =>
            {
                var item = PrinterListDataSource.AllPrinters.Find(printer => printer.Id == e.Key);
                if (item is null) return;
                
                item.IsActive = e.Value;
            }
            );
    }

    #endregion

    #region Methods

    private void DeleteJob()
    {
        // Deleting the job is reported as Closed with no printer, the same as the default outcome.
        Result = new GetFallbackPrinterResponse
        {
            Result = GetFallbackPrinterResult.Closed
        };
        
        InteractionFinished?.Invoke(this, EventArgs.Empty);
    }

    private void PullPrint()
    {
        // Reads SelectedPrinter, so this relies on a printer being selected when the command runs.
        Result = new GetFallbackPrinterResponse
        {
            Printer = SelectedPrinter.Printer,
            Result = GetFallbackPrinterResult.PullPrint
        };
        
        InteractionFinished?.Invoke(this, EventArgs.Empty);
    }

    private void PrintNow()
    {
        Result = new GetFallbackPrinterResponse
        {
            Printer = SelectedPrinter.Printer,
            Result = GetFallbackPrinterResult.DirectPrint
        };
        
        InteractionFinished?.Invoke(this, EventArgs.Empty);
    }
    
    private void SearchPrinter(string searchText)
    {
        PrinterListDataSource.DoSearch(searchText);
    }
    
    #endregion

    #region IDisposable

    /// <summary>
    /// disposedValue makes repeated calls do nothing. The handler is removed before the checker is
    /// disposed, so no later callback touches this instance.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                _printerChecker.PrinterAvailabilityChecked -= OnPrinterAvailabilityChecked;
                _printerChecker.Dispose();
            }
            
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    #endregion

    #region TypeSafe

    private readonly ITranslationProvider _translationProvider;
    private readonly IUiThreadProvider _uiThreadProvider;
    private readonly PrinterAvailabilityChecker _printerChecker;
    private bool disposedValue;

    #endregion
}
