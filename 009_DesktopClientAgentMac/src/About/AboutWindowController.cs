/*
 * Drives the About window: the generic WindowController base loads it by the "AboutWindow" name,
 * the view model loads its data once the window has loaded, and the two buttons either copy the
 * view model's prepared text or close the window.
 */
using AppKit;
using DesktopClient.Agent.Mac.ViewModels;
using DesktopClient.Agent.Mac.Windows;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Providers;
using Foundation;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Mac.About;

[Register("AboutWindowController")]
class AboutWindowController : WindowController<AboutViewModel>
{
    public override string WindowTitle { get; }

    public AboutWindowController(
        IOptions<AppOptions> appOptions,
        AboutViewModel aboutViewModel,
        ITranslationProvider translationProvider) 
        : base("AboutWindow", aboutViewModel)
    {
        // The title is resolved once, at construction, from the "About.Label" translation key.
        WindowTitle = translationProvider.GetTranslation("About.Label");
    }

    public override async void WindowDidLoad()
    {
        // The base call runs first so the window and its bindings exist before data arrives; the
        // awaited load then completes after this override has already returned to AppKit.
        base.WindowDidLoad();
        await Model.InitializeAsync();
    }

    /// <summary>
    /// Hides the base property with a typed view; the cast throws if the loaded window is not an
    /// AboutWindow.
    /// </summary>
    public new AboutWindow Window => (AboutWindow)base.Window;

    //button callbacks

    [Action("CopyToClipboardClicked:")]
    void CopyToClipboardClicked(NSButton sender)
    {
        // Copies the view model's combined text, which is not exported for binding and is read
        // only here.
        Utils.CopyToClipboard(Model.CopyToClipboard);
    }

    [Action("OkClicked:")]
    void OkClicked(NSObject sender)
    {
        Close();
    }

    void ReleaseDesignerOutlets()
    {
    }
}
