using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models.Services.LocalJob;
using DesktopClient.Shared.Providers;
using Microsoft.Extensions.Options;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DesktopClient.Agent.Win.UiWindows;

/// <summary>
/// Lets the user choose a fallback printer for a job while the print server is unavailable. The
/// provider waits for the model's InteractionFinished, so the window closes itself on it, and a
/// close by the user finishes the interaction with the Closed result.
/// </summary>
internal sealed partial class FallbackWindow : BaseWindow
{
    private bool _interactionFinished;

    public FallbackViewModel Model { get; }

    public GetFallbackPrinterResponse Result => Model.Result;

    public FallbackWindow(IOptions<AppOptions> appOptions, ITranslationProvider translationProvider, FallbackViewModel model)
    {
        Model = model;
        Model.InteractionFinished += OnInteractionFinished;

        InitializeComponent();
        Initialize(appOptions.Value, translationProvider.GetTranslation("Fallback.WindowTitle"),
            new Windows.Foundation.Size(600, 560), WindowAligment.Center, isAlwaysOnTop: true);

        Closed += OnClosed;
    }

    private void OnInteractionFinished(object? sender, EventArgs e)
    {
        _interactionFinished = true;
        DispatcherQueue.TryEnqueue(Close);
    }

    private void OnClosed(object sender, WindowEventArgs args)
    {
        Closed -= OnClosed;
        Model.InteractionFinished -= OnInteractionFinished;

        // Closed by the user: the job keeps the Closed result the model starts with.
        if (!_interactionFinished)
        {
            Model.DeleteJobCommand.Execute(null);
        }
    }

    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        Model.DeleteJobCommand.Execute(null);
    }

    private void PrinterSearch_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
    {
        Model.PrinterSearchCommand.Execute(sender.Text);
    }
}
