/*
 * Provides the Cocoa-facing models for the fallback print window. FallbackViewModel wraps the
 * shared fallback model and passes through the printer list source, selection, button flags and
 * the print and delete commands. It builds one JobModel for the job at construction. JobModel
 * exposes that job's details for binding, and FieldViewModel presents one field's name, with and
 * without a trailing colon.
 */
using System;
using AppKit;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;
using DesktopClient.Agent.Library.Sources;
using Foundation;
using System.Collections.Generic;
using System.Windows.Input;
using DesktopClient.Shared.RestApi.Models.Jobs;

namespace DesktopClient.Agent.Mac.ViewModels;

public class FallbackViewModel : ViewModel<Library.ViewModels.FallbackViewModel>
{
    /// <summary>
    /// Handlers are attached to the base model's event, so they fire when the shared layer finishes
    /// the interaction.
    /// </summary>
    public event EventHandler InteractionFinished
    {
        add { BaseModel.InteractionFinished += value; }
        remove { BaseModel.InteractionFinished -= value; }
    }

    [ExportExtended("Localizations")]
    public LocalizationsFallbackModel Localizations { get; }

    public PrinterDataSource PrinterListDataSource => BaseModel.PrinterListDataSource;

    /// <summary>
    /// Built once from BaseModel.Job in the constructor, so it keeps pointing at that job object
    /// even if the base later exposes a different one.
    /// </summary>
    public JobModel Job { get;  }

    [ExportExtended("DropDownButtonVisible")]
    public bool DropDownButtonVisible => BaseModel.DropDownButtonVisible;

    [ExportExtended("PrintButtonEnabled")]
    public bool PrintButtonEnabled => BaseModel.PrintButtonEnabled;

    /// <summary>
    /// Selection flows both ways: reads and writes go to the base model, which decides the button
    /// states.
    /// </summary>
    public Library.ViewModels.PrinterViewModel SelectedPrinter
    {
        get => BaseModel.SelectedPrinter;
        set => BaseModel.SelectedPrinter = value;
    }

    public FallbackViewModel(Library.ViewModels.FallbackViewModel notifyPropertyModel,
        LocalizationsJobDetailsModel localizationsJobDetailsModel, LocalizationsFallbackModel localizations)
        : base(notifyPropertyModel)
    {
        Job = new JobModel(BaseModel.Job, localizationsJobDetailsModel);
        Localizations = localizations;
    }

    public void SearchPrinters(string searchText)
    {
        // Text the command rejects is silently ignored.
        if (BaseModel.PrinterSearchCommand.CanExecute(searchText))
        {
            BaseModel.PrinterSearchCommand.Execute(searchText);
        }
    }

    public ICommand PrintNowCommand => BaseModel.PrintNowCommand;
    /// <summary>
    /// Exposed under a different name than the base PullPrintCommand it returns.
    /// </summary>
    public ICommand PullPrintNowCommand => BaseModel.PullPrintCommand;
    public ICommand DeleteJobCommand => BaseModel.DeleteJobCommand;
}

/// <summary>
/// An NSObject registered with Objective-C so key-value bindings can read its exported names.
/// </summary>
[Register("FieldViewModel")]
public class FieldViewModel : NSObject
{
    public FieldViewModel(Field field)
    {
        BackingField = field;
    }

    public Field BackingField { get; }

    [Export("Name")]
    public string Name
    {
        get => BackingField.Name;
    }

    [Export("NameWithColon")]
    public string NameWithColon
    {
        // For example, a field named "Color" reads as "Color:".
        get => $"{BackingField.Name}:";
    }
}

[Register]
public class JobModel : ViewModel<JobViewModel>
{

    [ExportExtended("Localizations")]
    public LocalizationsJobDetailsModel Localizations { get; }

    [ExportExtended("Name")]
    public string Name => BaseModel.Name;

    [ExportExtended("Selected")]
    public bool Selected
    {
        // Two-way: a checkbox bound here writes straight into the base job.
        get => BaseModel.Selected;
        set => BaseModel.Selected = value;
    }

    [ExportExtended("Color")]
    public bool Color => BaseModel.Color;

    [ExportExtended("PageCounts")]
    public int PageCounts => BaseModel.PageCounts;

    /// <summary>
    /// Converted with ToString so bindings receive text rather than the underlying paper value.
    /// </summary>
    [ExportExtended("Paper")]
    public string Paper => BaseModel.Paper.ToString();

    /// <summary>
    /// An unknown duplex setting (null) is shown as false.
    /// </summary>
    [ExportExtended("Duplex")]
    public bool Duplex => BaseModel.Duplex.GetValueOrDefault();

    [ExportExtended("Copies")]
    public int Copies => BaseModel.Copies;

    [ExportExtended("Price")]
    public string Price => BaseModel.Price;

    public JobModel(JobViewModel jobViewModel, LocalizationsJobDetailsModel localizations): base(jobViewModel)
    {
        Localizations = localizations;
    }
}
