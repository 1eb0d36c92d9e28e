/*
 * Wraps a server Printer for display. Colour and large-format flags default to true when the
 * server leaves them unset, and pull-print support defaults to false. ToString joins the name, a
 * location line and translated capability tags into one multi-line text.
 */
using DesktopClient.Shared.RestApi.Models;
using System;
using DesktopClient.Shared.Providers;

namespace DesktopClient.Agent.Library.ViewModels;

public class PrinterViewModel : NotifyPropertyModel
{
    private bool _isActive;

    private readonly ITranslationProvider _translationProvider;

    public Printer Printer { get; }

    public int Id { get; init; }

    public string Name { get; init; }

    public string Address { get; init; }

    public bool IsActive
    {
        get => _isActive;
        set => SetValue(ref _isActive, value);
    }

    public bool IsSelected { get; init; }

    public string Location { get; init; }

    public bool PullPrintSupport => Printer.Fallback?.PullPrintSupport ?? false;

    public bool IsLocationEmpty => string.IsNullOrEmpty(Location);

    public bool Color => Printer.Color ?? true;

    public bool SupportsLargeFormats => Printer.Large ?? true;

    public string LargeFormatTooltip { get; }
    public string ColorTooltip { get; }
    public string MonoTooltip { get; }
    public string PullPrintTooltip { get; }

    public PrinterViewModel(Printer printer, ITranslationProvider translationProvider)
    {
        // Id.Value throws InvalidOperationException when the printer has no id.
        Id = printer.Id.Value;
        Name = printer.Name;
        Address = printer.IpAddress;
        Location = printer.Location;
        Printer = printer;
        _translationProvider = translationProvider;
    }

    public override string ToString()
    {
        // The second line shows the address when the location is empty. One of the colour or
        // monochrome texts always appears, followed by the large-format and pull-print tags after
        // spaces. For example, a colour printer with no location, no large formats and pull print
        // gives the name, then the address, then the colour text, two spaces and the pull-print
        // text.
        return $"{Name}{Environment.NewLine}{(IsLocationEmpty ? Address : Location)}{Environment.NewLine}{(Color ? $"{_translationProvider.GetTranslation("Fallback.ColorPrinter.Text")}" : "")}{(!Color ? $"{_translationProvider.GetTranslation("Fallback.MonochromePrinter.FulltextSearch")}" : "")} {(SupportsLargeFormats ? $"{_translationProvider.GetTranslation("Fallback.LargePrinter.Text")}" : "")} {(PullPrintSupport ? $"{_translationProvider.GetTranslation("Fallback.PullPrintTag.Text")}" : "")}";
    }
}
