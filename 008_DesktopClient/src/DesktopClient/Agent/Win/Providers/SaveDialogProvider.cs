/*
 * Opens a Win32 save-file dialog on the UI thread and returns the path produced by
 * Win32FilePicker, or null if showing the dialog threw.
 */
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.UI;
using DesktopClient.Agent.Win.Controls;
using System;
using System.Collections.Generic;
using WinRT.Interop;

namespace DesktopClient.Agent.Win.Providers;

internal class SaveDialogProvider : ISaveDialogProvider
{
    private readonly ILogger _logger;
    private readonly IUiThreadProvider _uiThreadProvider;

    public SaveDialogProvider(ILogger<SaveDialogProvider> logger, IUiThreadProvider uiThreadProvider)
    {
        _logger = logger;
        _uiThreadProvider = uiThreadProvider;
    }


    public async Task<string?> ShowAsync(string? defaultFolder, string? defaultFileName, KeyValuePair<string, string>[] filters)
    {
        string? file = null;

        await _uiThreadProvider.InvokeAsync(() =>
        {
            try
            {
                // A new WinUI Window is created only to obtain an HWND that owns the picker, and
                // it is not activated here.
                var windowHandle = WindowNative.GetWindowHandle(new Window());
                // The null-forgiving operators pass null folder or file names straight through to
                // the picker.
                file = Win32FilePicker.SaveFileDialog(defaultFolder!, windowHandle, defaultFileName!, filters);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the caller sees a null path.
                _logger.LogError(ex, @"SaveDialog failed.");
            }
        });
        return file;
    }
}
