/*
 * Enlarges a BaseWindow when a ContentDialog needs more room, and restores the earlier size on
 * Dispose. The constructor records the content's render size, subscribes to the dialog's
 * SizeChanged and holds the handle from TemporarlyDisableAutoResizing. The handler grows only the
 * dimensions the dialog plus margin exceeds, then unsubscribes. Dispose releases the handle,
 * shrinks back if a resize happened, and detaches the handler.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DesktopClient.Agent.Win.Helpers;

using DesktopClient.Agent.Win.UiWindows;
using System;

internal class ContentDialogAutoResizer : IDisposable
{
    private readonly BaseWindow _window;
    private readonly ContentDialog _contentDialog;

    private readonly Windows.Foundation.Size _originalSize;
    private readonly IDisposable _disabledAutoresizingParentWindow;
    private readonly int _margin;

    private bool disposedValue;

    private bool _resized;

    public ContentDialogAutoResizer(BaseWindow window, ContentDialog contentDialog, int margin = 10)
    {
        _window = window;
        _contentDialog = contentDialog;
        _originalSize = _window.Content.RenderSize;
        _contentDialog.SizeChanged += OnSizeChanged;
        _margin = margin;
        _disabledAutoresizingParentWindow = window.TemporarlyDisableAutoResizing();
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Example: dialog width 500, margin 10 and content width 400 give 510. A height of 300 +
        // 10 against 600 stays null, so the current height is kept.
        int? newMinDesiredWidth = e.NewSize.Width + _margin > _window.Content.RenderSize.Width
            ? (int?)e.NewSize.Width + _margin
            : null;
        int? newMinDesiredHeight = e.NewSize.Height + _margin > _window.Content.RenderSize.Height
            ? (int?)e.NewSize.Height + _margin
            : null;
        if (newMinDesiredWidth.HasValue || newMinDesiredHeight.HasValue)
        {
            _window.Resize(
                newMinDesiredWidth ?? (int)_window.Content.RenderSize.Width,
                newMinDesiredHeight ?? (int)_window.Content.RenderSize.Height,
                true);
            _resized = true;
        }

        // Detaching here means only the first size change is handled.
        _contentDialog.SizeChanged -= OnSizeChanged;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                _disabledAutoresizingParentWindow.Dispose();
                // Restores the size recorded in the constructor only when the handler actually
                // resized. Fractions are truncated by the int casts.
                if (_resized)
                {
                    _window.Resize((int)_originalSize.Width, (int)_originalSize.Height, true);
                }
                _contentDialog.SizeChanged -= OnSizeChanged;
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
