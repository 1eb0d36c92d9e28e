/*
 * Wraps the shared capture-drivers view model for Cocoa bindings. Window, loading state, progress
 * text and the close event pass straight through to it. The wrapper keeps its own list of Mac
 * printer-driver wrappers and the active selection. When the base reports a PrinterDrivers change,
 * the list is rebuilt before the notification goes on. Choosing a printer pushes its base model
 * back, so both layers agree on the selection.
 */
using Foundation;
using System.Collections.Generic;
using System.Linq;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Mac.ViewModels;

public class CaptureDriversViewModel : ViewModel<Library.ViewModels.CaptureDriversViewModel>
{
    /// <summary>
    /// Holds the Mac wrapper for the selection; the setter keeps the base model's SelectedPrinter
    /// in step with it.
    /// </summary>
    private PrinterDriverViewModel _activePrinter;

    /// <summary>
    /// Subscriptions are attached directly to the base model's event, so closing is requested by
    /// the shared layer.
    /// </summary>
    public event EventHandler CloseRequested
    {
        add => BaseModel.CloseRequested += value;
        remove => BaseModel.CloseRequested -= value;
    }

    public IWindow Window
    {
        get => BaseModel.Window;
        set => BaseModel.Window = value;
    }

    [ExportExtended("ActivePrinter")]
    public PrinterDriverViewModel ActivePrinter
    {
        get => _activePrinter;
        set
        {
            // The preset flags are computed from ActivePrinter and have no setters, so their names
            // are announced together with it to keep bound controls current.
            SetValue(ref _activePrinter, value, nameof(ActivePrinter), nameof(PresetsAvailable), 
                nameof(CustomPresetsAvailable), nameof(JobPresetsAvailable));
            
            // Reads the field after SetValue, so assigning null clears the selection.
            BaseModel.SelectedPrinter = _activePrinter?.BaseModel;
        }
    }

    /// <summary>
    /// Stays null until the base first reports a PrinterDrivers change, and is replaced with a new
    /// list on each such change.
    /// </summary>
    public List<PrinterDriverViewModel> PrinterDrivers { get; private set; }

    [ExportExtended("UploadButtonEnabled")]
    public bool UploadButtonEnabled => BaseModel.UploadButtonEnabled;

    [ExportExtended("IsLoading")]
    public bool IsLoading
    {
        get => BaseModel.IsLoading;
        set => BaseModel.IsLoading = value;
    }

    [ExportExtended("ProgressLabel")]
    public string ProgressLabel
    {
        get => BaseModel.ProgressLabel;
        set => BaseModel.ProgressLabel = value;
    }

    /// <summary>
    /// A new wrapper is created on every read, so two reads never return the same object.
    /// </summary>
    [ExportExtended("User")] public UserViewModel User => new(BaseModel.User);

    [ExportExtended("CustomPresetsAvailable")]
    public bool CustomPresetsAvailable =>
        ActivePrinter?.Presets.Any(preset => preset.PresetType == PrinterDriverCore.MacOs.PresetType.Custom) ?? false;
    
    [ExportExtended("JobPresetsAvailable")]
    public bool JobPresetsAvailable =>
        ActivePrinter?.Presets.Any(preset => preset.PresetType == PrinterDriverCore.MacOs.PresetType.Job) ?? false;
    
    [ExportExtended("PresetsAvailable")]
    public bool PresetsAvailable => CustomPresetsAvailable || JobPresetsAvailable;
    
    [ExportExtended("Localizations")]
    public LocalizationsCaptureDriversModel Localizations { get; }

    public CaptureDriversViewModel(Library.ViewModels.CaptureDriversViewModel captureDriversViewModel, LocalizationsCaptureDriversModel localizations) : base(captureDriversViewModel)
    {
        Localizations = localizations;
    }

    public Task InitializeAsync()
    {
        return BaseModel.InitializeAsync();
    }

    protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(BaseModel.PrinterDrivers))
        {
            // OfType skips entries of any other type, and nulls, before each one is wrapped.
            PrinterDrivers = BaseModel.PrinterDrivers
                .OfType<Library.ViewModels.PrinterDriverViewModel>()
                .Select(printer => new PrinterDriverViewModel(printer))
                .ToList();
        }

        // The list is rebuilt before the base handler runs, so listeners notified about
        // PrinterDrivers read the new list.
        base.OnPropertyChanged(sender, e);
    }

    public void CapturePrinters()
    {
        // When the command cannot execute, the call does nothing.
        if (BaseModel.CaptureCommand.CanExecute(null))
        {
            BaseModel.CaptureCommand.Execute(null);
        }
    }
}
