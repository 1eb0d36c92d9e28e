using DesktopClient.Shared.Configuration.Options;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Win.UiWindows;

/// <summary>
/// Empty window that hosts a dialog shown without a parent window. It starts empty and grows to
/// the dialog's size.
/// </summary>
internal sealed partial class DummyWindow : BaseWindow
{
    public DummyWindow(IOptions<AppOptions> appOptions)
    {
        InitializeComponent();
        Initialize(appOptions.Value);
    }

    /// <summary>
    /// The content loads only once the window is activated, and the dialog is shown from the
    /// WindowLoaded handler. So subscribing activates the window; the handler is attached first and
    /// cannot miss the event.
    /// </summary>
    public new event EventHandler? WindowLoaded
    {
        add
        {
            base.WindowLoaded += value;
            Activate();
        }
        remove => base.WindowLoaded -= value;
    }
}
