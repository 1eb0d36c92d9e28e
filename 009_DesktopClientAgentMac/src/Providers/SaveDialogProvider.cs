/*
 * Shows a native save panel on the UI thread and returns the chosen file path, or null when the
 * user cancels. The panel runs without blocking, so its completion handler signals an async
 * manual-reset event. The caller awaits that event after the UI-thread call returns.
 */
using AppKit;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.UI;
using Foundation;
using Nito.AsyncEx;

namespace DesktopClient.Agent.Mac.Providers;

public class SaveDialogProvider : ISaveDialogProvider
{
    private readonly IUiThreadProvider _uiThreadProvider;

    public SaveDialogProvider(IUiThreadProvider uiThreadProvider)
    {
        _uiThreadProvider = uiThreadProvider;
    }

    public async Task<string?> ShowAsync(string defaultFolder, string defaultFileName, params KeyValuePair<string, string>[] filters)
    {
        var manualResetEvent = new AsyncManualResetEvent();
        string? file = null;
        await _uiThreadProvider.InvokeAsync(() =>
        {
            var nsSavePanel = NSSavePanel.SavePanel;
            nsSavePanel.CanCreateDirectories = true;
            nsSavePanel.NameFieldStringValue = defaultFileName;

            nsSavePanel.Begin(result =>
            {
                // Any result other than OK leaves file null but still releases the waiting caller.
                if (result != (nint)(int)NSPanelButtonType.Ok)
                {
                    manualResetEvent.Set();
                    return;
                }

                file = nsSavePanel.Url.Path;
                manualResetEvent.Set();
            });

            // The panel is brought to the front and the app is activated, so the panel appears
            // above other applications' windows.
            nsSavePanel.MakeKeyAndOrderFront(NSRunningApplication.CurrentApplication);
            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
        });
        await manualResetEvent.WaitAsync();
        return file;
    }
}
