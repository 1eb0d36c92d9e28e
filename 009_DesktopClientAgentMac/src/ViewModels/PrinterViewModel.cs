/*
 * Mac wrapper over the shared printer view model that exposes printer attributes to bindings and
 * derives two text colors from IsActive. Because the colors are computed, the property change
 * overrides announce them, before and after, whenever IsActive changes, alongside the base
 * notices.
 */
using System.ComponentModel;
using AppKit;
using CommunityToolkit.Mvvm.ComponentModel;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;
using Foundation;

namespace DesktopClient.Agent.Mac.ViewModels
{
    public class PrinterViewModel: ViewModel<Library.ViewModels.PrinterViewModel>
    {
        [ExportExtended("Localizations")]
        public LocalizationsPrinterViewModel Localizations { get; }

        [ExportExtended("Name")]
        public string Name => BaseModel.Name;
        [ExportExtended("Location")]
        public string Location => BaseModel.Location;
        [ExportExtended("Color")]
        public bool Color => BaseModel.Color;
        [ExportExtended("SupportsLargeFormats")]
        public bool SupportsLargeFormats => BaseModel.SupportsLargeFormats;
        [ExportExtended("IsActive")]
        public bool IsActive => BaseModel.IsActive;
        
        [ExportExtended("PrintNameColor")]
        public NSColor PrintNameColor => IsActive ? NSColor.Label : NSColor.DisabledControlText;

        [ExportExtended("LocationColor")]
        public NSColor LocationColor => IsActive ? NSColor.SecondaryLabel : NSColor.DisabledControlText;

        [ExportExtended("PullPrintSupport")]
        public bool PullPrintSupport => BaseModel.PullPrintSupport;

        public PrinterViewModel(Library.ViewModels.PrinterViewModel notifyPropertyModel, LocalizationsPrinterViewModel localizations): base(notifyPropertyModel)
        {
            Localizations = localizations;
        }

        protected override void OnPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            base.OnPropertyChanging(sender, e);
            
            if (e.PropertyName == nameof(IsActive))
            {
                // Pairs with the DidChangeValue in OnPropertyChanged; both must stay keyed to
                // IsActive so every will-change notice for the colors gets its matching
                // did-change.
                WillChangeValue(nameof(PrintNameColor), nameof(LocationColor));
            }
        }
        
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
            
            if (e.PropertyName == nameof(IsActive))
            {
                DidChangeValue(nameof(PrintNameColor), nameof(LocationColor));
            }
        }
    }
}
