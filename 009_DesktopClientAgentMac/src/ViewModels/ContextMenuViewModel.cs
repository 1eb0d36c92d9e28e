/*
 * Exposes the shared context-menu model to Cocoa bindings. Visibility and enabled flags, and most
 * commands, pass straight through to the base model. Capturing drivers is handled on the Mac side
 * instead: the injected window factory creates a capture-drivers window, which is then shown.
 */
using DesktopClient.Agent.Library.Window;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Foundation;

namespace DesktopClient.Agent.Mac.ViewModels;

internal class ContextMenuViewModel : ViewModel<Library.ViewModels.ContextMenuViewModel>
{
    /// <summary>
    /// Used only to create the capture-drivers window on demand.
    /// </summary>
    private readonly IWindowsFactory _windowsFactory;

    [ExportExtended("Localizations")]
    public LocalizationsContextMenu Localizations { get; }
    
    [ExportExtended("AreAdminOptionsVisible")]
    public bool AreAdminOptionsVisible => BaseModel.AreAdminOptionsVisible;

    [ExportExtended("IsGeneratePinOrUpdatePrintersVisible")]
    public bool IsGeneratePinOrUpdatePrintersVisible => BaseModel.IsGeneratePinOrUpdatePrintersVisible;

    [ExportExtended("IsUpdatePrintersVisible")]
    public bool IsUpdatePrintersVisible => BaseModel.IsUpdatePrintersVisible;

    [ExportExtended("IsUpdatePrintersEnabled")]
    public bool IsUpdatePrintersEnabled => BaseModel.IsUpdatePrintersEnabled;

    [ExportExtended("IsRefreshConfigurationEnabled")]
    public bool IsRefreshConfigurationEnabled => BaseModel.IsRefreshConfigurationEnabled;

    [ExportExtended("IsGeneratePinEnabled")]
    public bool IsGeneratePinEnabled => BaseModel.IsGeneratePinEnabled;

    [ExportExtended("IsGeneratePinVisible")]
    public bool IsGeneratePinVisible => BaseModel.IsGeneratePinVisible;

    [ExportExtended("IsCaptureDriversVisible")]
    public bool IsCaptureDriversVisible => BaseModel.IsCaptureDriversVisible;

    [ExportExtended("IsHelpVisible")]
    public bool IsHelpVisible => BaseModel.IsHelpVisible;

    /// <summary>
    /// A new AsyncRelayCommand is built on every read, so each access returns a separate command
    /// with its own execution state.
    /// </summary>
    public ICommand CaptureDriversCommand => new AsyncRelayCommand(CaptureDriversAsync);

    public ICommand UpdatePrintersCommand => BaseModel.UpdatePrintersCommand;

    public ICommand GeneratePinCommand => BaseModel.GeneratePinCommand;

    public ICommand RefreshClientConfigurationCommand => BaseModel.RefreshClientConfigurationCommand;

    public ICommand AboutCommand => BaseModel.AboutCommand;

    public ICommand HelpCommand => BaseModel.HelpCommand;

    public ICommand CollectLogsCommand => BaseModel.CollectLogsCommand;

    /// <summary>
    /// Waits for the factory to finish creating the window before showing it.
    /// </summary>
    private async Task CaptureDriversAsync()
    {
        (await _windowsFactory.CreateCaptureDriversWindow()).Show();
    }

    public ContextMenuViewModel(Library.ViewModels.ContextMenuViewModel vm, IWindowsFactory windowsFactory, LocalizationsContextMenu localizations) : base(vm)
    {
        _windowsFactory = windowsFactory;
        Localizations = localizations;
    }
}
