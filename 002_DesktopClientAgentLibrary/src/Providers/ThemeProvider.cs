/*
 * Base for theme sources: a subclass supplies GetTheme and calls OnThemeChanged, which raises
 * ThemeChanged with the theme read at that moment.
 */
using System;

namespace DesktopClient.Agent.Library.Providers;

public abstract class ThemeProvider
{
    public abstract Theme GetTheme();

    public event EventHandler<ThemeChangedEventArgs> ThemeChanged;

    public bool IsDark => GetTheme() == Theme.Dark;
    public bool IsLight => !IsDark;

    protected void OnThemeChanged() => ThemeChanged?.Invoke(this, new ThemeChangedEventArgs { Theme = GetTheme() });


}
public class ThemeChangedEventArgs : EventArgs
{
    public Theme Theme { get; init; }
}
