/*
 * Tracks the system light and dark appearance. The watcher observes the distributed
 * appearance-change notification and raises ThemeChanged. ThemeProvider forwards that event to the
 * library base's change handling, and GetTheme reads the current appearance on the main thread.
 */
using AppKit;
using DesktopClient.Agent.Library.Providers;
using Foundation;

namespace DesktopClient.Agent.Mac.Providers;

internal class ThemeNotificationWatcher : NSObject
{
    /// <summary>
    /// The distributed notification name the system posts when the interface appearance changes.
    /// </summary>
    static readonly NSString EventKeyName = new NSString("AppleInterfaceThemeChangedNotification");
    static readonly ObjCRuntime.Selector CallbackName = new ObjCRuntime.Selector("onThemeChanged:");

    public event EventHandler ThemeChanged;

    public ThemeNotificationWatcher()
    {
        // The null object argument means notifications from any sender are delivered to
        // onThemeChanged:.
        NSDistributedNotificationCenter.DefaultCenter.AddObserver(
            this,
            CallbackName,
            EventKeyName,
            null);
    }

    [Export("onThemeChanged:")]
    public void OnThemeChanged(NSObject change)
    {
        ThemeChanged?.Invoke(this, EventArgs.Empty);
    }

    protected override void Dispose(bool disposing) {
       // Removes every registration of this observer, so no callback reaches a disposed object.
       NSDistributedNotificationCenter.DefaultCenter.RemoveObserver(this);
       base.Dispose (disposing);
    }
}

internal class ThemeProvider : Library.Providers.ThemeProvider, IDisposable
{
    private bool disposedValue;
    readonly ThemeNotificationWatcher _themeNotificationWatcher = new ThemeNotificationWatcher();

    public ThemeProvider()
    {
        _themeNotificationWatcher.ThemeChanged += OnThemeChanged;
    }

    private void OnThemeChanged(object? sender, EventArgs e) => OnThemeChanged();

    public override Theme GetTheme()
    {
        bool isDark = false;
        // InvokeOnMainThread waits until the delegate has run, so isDark is set before it is read.
        NSApplication.SharedApplication.InvokeOnMainThread(() =>
        {
            isDark = Utils.IsDarkAppearance();
        });

        return isDark ? Theme.Dark : Theme.Light;
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls do nothing after the first.
        if (!disposedValue)
        {
            if (disposing)
            {
                _themeNotificationWatcher?.Dispose();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
