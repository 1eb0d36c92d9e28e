/*
 * Follows the system light/dark theme through a hidden Page's ActualTheme. It caches the current
 * value and calls the base class's change notification whenever that theme changes.
 */
using System;
using DesktopClient.Agent.Library.Providers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DesktopClient.Agent.Win.Providers;

internal class ThemeProvider : Library.Providers.ThemeProvider, IDisposable
{
    private readonly Page _dummyPage;
    private bool _disposedValue;
    private Theme _currentTheme;

    public ThemeProvider() : base()
    {
        _dummyPage = new Page();
        _dummyPage.ActualThemeChanged += OnThemeChanged;
        // The theme is read once at construction, so GetTheme has a value before any change event.
        _currentTheme = GetPageTheme;
    }

    private void OnThemeChanged(FrameworkElement sender, object args)
    {
        _currentTheme = GetPageTheme;
        OnThemeChanged();
    }

    /// <summary>
    /// Any theme other than Dark, Default included, maps to Light.
    /// </summary>
    private Theme GetPageTheme => _dummyPage.ActualTheme != ElementTheme.Dark ? Theme.Light : Theme.Dark;

    public override Theme GetTheme()
    {
        return _currentTheme;
    }

    /// <summary>
    /// Disposing only detaches the theme handler, and later calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                _dummyPage.ActualThemeChanged -= OnThemeChanged;
            }
            _disposedValue = true;
        }
    }
    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
