/*
 * Shows an about dialog bound to an injected AboutViewModel: a 600 by 300 launch size, centered on
 * screen, kept fitted to its content as it changes, and closed by its single button.
 */
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Providers;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Win.UiWindows;

internal sealed partial class AboutWindow : BaseWindow
{
    public AboutViewModel Model { get; private set; }

    public AboutWindow(IOptions<AppOptions> appOptions, ITranslationProvider translationProvider, AboutViewModel model)
    {
        Model = model;
        this.InitializeComponent();

        this.Initialize(appOptions.Value, null, new(600, 300), WindowAligment.Center, false, autoResize: true);
    }

    private void Button_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        this.Close();
    }
}
