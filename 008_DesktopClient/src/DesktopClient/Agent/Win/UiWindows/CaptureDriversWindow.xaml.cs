/*
 * Shows a non-closable capture-drivers window for an injected CaptureDriversViewModel. The model
 * receives a reference to the window and closes it by raising CloseRequested. Once the content
 * loads, the model is initialized asynchronously. Clicked list items become the model's selected
 * printer.
 */
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Win.UiWindows.UserControls;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Providers;

namespace DesktopClient.Agent.Win.UiWindows;

internal partial class CapturesDriversWindow : BaseWindow
{
    public CaptureDriversViewModel Model { get; }

    public CapturesDriversWindow(ILogger<CapturesDriversWindow> logger, IOptions<AppOptions> appOptions, 
        ITranslationProvider translationProvider, CaptureDriversViewModel model)
    {
        Model = model;
        // The back-reference is set before InitializeComponent and Initialize run, so the model
        // holds it from the start.
        Model.Window = this;
        Model.CloseRequested += OnCloseRequested;
        InitializeComponent();

        this.Initialize(appOptions.Value, translationProvider.GetTranslation("CaptureDriversWindow.Title"), new(710, 660), isClosable: false);

        // Initialization waits until the content has loaded, not until construction finishes.
        WindowLoaded += OnWindowsLoaded;
    }

    private void OnCloseRequested(object? sender, EventArgs e)
    {
        Close();
    }

    private async void OnWindowsLoaded(object? sender, EventArgs e)
    {
        await Model.InitializeAsync();
    }

    private void ListView_ItemClick(object? sender, ItemClickEventArgs e)
    {
        // A clicked item that is not a PrinterDriverViewModel sets SelectedPrinter to null.
        Model.SelectedPrinter = e.ClickedItem as PrinterDriverViewModel;
    }
}
