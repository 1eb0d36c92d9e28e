/*
 * Shows WinUI ContentDialogs for message and yes/no prompts, either on a caller's window or on a
 * temporary dummy window. A per-sender async lock holds back a second dialog on the same window
 * until the first closes. The window-less overloads create a dummy window, wait for its
 * WindowLoaded event, show the dialog through the window-based overload, and then close the window
 * on the UI thread.
 */
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Agent.Win.Helpers;
using DesktopClient.Agent.Win.UiWindows;
using DesktopClient.Shared.Providers;
using Nito.AsyncEx;

namespace DesktopClient.Agent.Win.Providers;

internal class DialogBoxProvider : IDialogBoxProvider
{
    private readonly IUiThreadProvider _uiThreadProvider;
    private readonly ITranslationProvider _translationProvider;
    private readonly WindowsFactory _windowsFactory;

    /// <summary>
    /// One AsyncLock is added for each distinct sender and kept for the provider's lifetime. Access
    /// is guarded by a monitor lock on the dictionary itself.
    /// </summary>
    private readonly Dictionary<object, AsyncLock> _sender2AsyncLock = new();

    public DialogBoxProvider(ITranslationProvider translationProvider, WindowsFactory windowsFactory, IUiThreadProvider uiThreadProvider)
    {
        _uiThreadProvider = uiThreadProvider;
        _translationProvider = translationProvider;
        _windowsFactory = windowsFactory;
    }

    public async Task ShowMessageDialogAsync(string title, string body, DialogBoxType type)
    {
        var window = await _windowsFactory.CreateDummyWindow();
        var asyncResetEvent = new AsyncManualResetEvent();

        // The handler is attached on the UI thread, and the dialog is shown only once the window
        // has loaded, because it needs the window's XamlRoot.
        await _uiThreadProvider.InvokeAsync(() =>
        {
            window.WindowLoaded += async (sender, args) =>
            {
                window.Activate();
                await ShowMessageDialogAsync(window, title, body, type);
                asyncResetEvent.Set();
            };
        });

        // The event handler is async void and cannot be awaited, so the reset event is how this
        // method learns that the dialog has closed.
        await asyncResetEvent.WaitAsync();
        await _uiThreadProvider.InvokeAsync(window.Close);
    }

    public async Task ShowMessageDialogAsync(IWindow parentWindow, string title, string body, DialogBoxType type)
    {
        // Only BaseWindow is accepted because the dialog must be attached to its Content.XamlRoot.
        if (parentWindow is not BaseWindow senderWindow)
        {
            throw new ArgumentException("Sender must be a Window");
        }

        // The lock is held until this method returns, after the dialog closes, so a concurrent
        // call for the same window waits its turn.
        using var senderLock = await AcquireSenderLock(parentWindow);

        var dialog = new ContentDialog();
        dialog.Style = (Microsoft.UI.Xaml.Application.Current.Resources["CustomDefaultContentDialogStyle"]) as Microsoft.UI.Xaml.Style;
        dialog.Title = title;
        dialog.XamlRoot = senderWindow.Content.XamlRoot;

        dialog.PrimaryButtonText = _translationProvider.GetTranslation("Button.Ok.Text");

        dialog.DefaultButton = ContentDialogButton.Primary;

        var page = new ContentDialogPage
        {
            TextContent = body,
            DialogTypeIcon = GetDialogType(type)
        };

        dialog.Content = page;
        // The resizer is disposed as soon as ShowAsync completes.
        using var autoResizer = new ContentDialogAutoResizer(senderWindow, dialog, 10);
        await dialog.ShowAsync();
    }

    /// <summary>
    /// The dictionary lookup happens under a monitor lock, but the AsyncLock is awaited outside it,
    /// since awaiting inside a lock statement is not allowed. Disposing the returned object
    /// releases the sender's lock.
    /// </summary>
    public async Task<IDisposable> AcquireSenderLock(object sender)
    {
        AsyncLock? asyncLock;
        lock (_sender2AsyncLock)
        {
            if (!_sender2AsyncLock.TryGetValue(sender, out asyncLock))
            {
                asyncLock = new AsyncLock();
                _sender2AsyncLock.Add(sender, asyncLock);
            }
        }

        return await asyncLock.LockAsync();
    }

    public async Task<bool> ShowYesNoQuestionDialogAsync(IWindow parentWindow, string title, string body)
    {
        if (parentWindow is not BaseWindow senderWindow)
        {
            throw new ArgumentException("Sender must be a Window");
        }

        using var senderLock = await AcquireSenderLock(parentWindow);

        var dialog = new ContentDialog();
        dialog.Style = (Microsoft.UI.Xaml.Application.Current.Resources["CustomDefaultContentDialogStyle"]) as Microsoft.UI.Xaml.Style;
        dialog.Title = title;
        dialog.XamlRoot = senderWindow.Content.XamlRoot;

        dialog.PrimaryButtonText = _translationProvider.GetTranslation("Button.Yes.Text");
        dialog.DefaultButton = ContentDialogButton.Primary;

        dialog.SecondaryButtonText = _translationProvider.GetTranslation("Button.Cancel.Text");

        var page = new ContentDialogPage
        {
            TextContent = body
        };

        dialog.Content = page;
        using var autoResizer = new ContentDialogAutoResizer(senderWindow, dialog, 10);
        var result = await dialog.ShowAsync();

        // The secondary (Cancel) button or any other close counts as false.
        return result == ContentDialogResult.Primary;
    }

    public async Task<bool> ShowYesNoQuestionDialogAsync(string title, string body)
    {
        // The handler writes result before calling Set, so reading it after WaitAsync sees the
        // dialog's answer. If the dialog never runs, it stays false.
        var result = false;
        var window = await _windowsFactory.CreateDummyWindow();
        var asyncResetEvent = new AsyncManualResetEvent();

        await _uiThreadProvider.InvokeAsync(() =>
        {
            window.WindowLoaded += async (sender, args) =>
            {
                window.Activate();
                result = await ShowYesNoQuestionDialogAsync(window, title, body);
                asyncResetEvent.Set();
            };
        });

        await asyncResetEvent.WaitAsync();
        await _uiThreadProvider.InvokeAsync(window.Close);

        return result;
    }

    private static DialogType GetDialogType(DialogBoxType type)
    {
        // Unmapped values fall back to Information.
        return type switch
        {
            DialogBoxType.Error => DialogType.Error,
            DialogBoxType.Info => DialogType.Information,
            DialogBoxType.Warning => DialogType.Warning,
            _ => DialogType.Information,
        };
    }
}
