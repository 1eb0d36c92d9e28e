/*
 * Base for the app's WinUI windows. It captures the native handle and WindowId at construction.
 * Initialize then sets the icon, size, title, presenter options, theme and screen position. Sizes
 * are given in 96-DPI units and scaled to the window's DPI. When content drives the size, Loaded
 * and SizeChanged handlers resize and realign the window. OnClosed detaches every handler
 * Initialize attached, disposes the themer and raises WindowClosed.
 */
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using System.Runtime.InteropServices;
using Vanara.PInvoke;
using Windows.Graphics;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Dwm;
using Windows.Win32.UI.WindowsAndMessaging;
using WinRT.Interop;
using HWND = Windows.Win32.Foundation.HWND;
using DesktopClient.Agent.Win.Helpers;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Agent.Library.Window;

namespace DesktopClient.Agent.Win.UiWindows;

internal abstract class BaseWindow : Window, IWindow
{
    /// <summary>
    /// 96 DPI is 100% scaling, so dpi / 96 is the scale factor; for example, 144 DPI gives 1.5.
    /// </summary>
    private const int DefaultDpi = 96;
    /// <summary>
    /// Guards _firstActivationHandled so OnFirstActivated runs its body only once even if Activated
    /// fires repeatedly.
    /// </summary>
    private readonly object _lock = new();

    private readonly WindowThemer _windowThemer;

    private bool _firstActivationHandled;
    private WindowAligment _windowAligment;

    public event EventHandler? WindowClosed;

    public HWND HWnd { get; }

    public WindowId WindowId { get; }

    public FrameworkElement ContentAsFrameworkElement => (FrameworkElement)this.Content;

    protected BaseWindow()
    {
        this.HWnd = (HWND)WindowNative.GetWindowHandle(this);
        this.WindowId = Win32Interop.GetWindowIdFromWindow(this.HWnd);
        this.Activated += OnFirstActivated;
        _windowThemer = new WindowThemer(this);
    }

    public event EventHandler? WindowLoaded;

    private bool _autoResize;

    /// <summary>
    /// Call after InitializeComponent, because it reads Content as a FrameworkElement and
    /// subscribes to its events. Sizing runs before Align because positions are computed from
    /// AppWindow.Size.
    /// </summary>
    protected void Initialize(AppOptions appOptions, string? windowName = null, Windows.Foundation.Size? prefferedLaunchSize = null,
        WindowAligment windowAligment = WindowAligment.Center, bool isAlwaysOnTop = false, bool hasOwnTitleBar = false, bool isMaximizable = false,
        bool isResizable = false, bool isClosable = true, bool autoResize = false)
    {
        _windowAligment = windowAligment;

        this.AppWindow.SetIcon("Assets\\Light\\AppIcons\\" + appOptions.Brand + "\\AppIcon.ico");
        if (prefferedLaunchSize.HasValue)
        {
            // Launch size is in 96-DPI units and is scaled by the window's DPI inside Resize.
            Resize((int)prefferedLaunchSize.Value.Width, (int)prefferedLaunchSize.Value.Height, true);
        }
        else
        {
            // Without a launch size, the window starts at 0 by 0 and is resized to the content's
            // rendered size once it loads.
            ContentAsFrameworkElement.Loaded += ResizeOnLoaded;
            Resize(0, 0, true); //auto-gernerated resizing (using const default parametrs)
        }

        // Non-short-circuit OR; both sides are evaluated, and SizeChanged is followed when there
        // is no launch size or autoResize is set.
        if (!prefferedLaunchSize.HasValue | autoResize)
        {
            //handle resizing when the content size is dynamically changed (eg. expander control)
            ContentAsFrameworkElement.SizeChanged += OnContentSizeChanged;
            _autoResize = true;
        }

        // Yields "BrandedAppName - windowName", or just the branded name when windowName is null
        // or empty.
        this.AppWindow.Title = appOptions.BrandedAppName + (string.IsNullOrEmpty(windowName) ? "" : (" - " + windowName));

        var presenter = (this.AppWindow.Presenter as OverlappedPresenter);
        presenter.IsResizable = isResizable;
        presenter.IsMaximizable = isMaximizable;
        presenter.IsAlwaysOnTop = isAlwaysOnTop;
        if (!isClosable)
        {
            // Grays out Close in the system menu so the window cannot be closed from there.
            PInvoke.EnableMenuItem(PInvoke.GetSystemMenu(HWnd, false), PInvoke.SC_CLOSE, MENU_ITEM_FLAGS.MF_GRAYED);
        }

        if (hasOwnTitleBar)
        {
            // Removes the system title bar but keeps the border, so the content must draw its own
            // title area.
            presenter.SetBorderAndTitleBar(hasBorder: true, hasTitleBar: false);
        }
        else
        {
            // Title bar colour is adjusted only when the system title bar is kept.
            UpdateTitleBarBackgroundColor();
        }
        Align();

        _windowThemer.Apply();

        ContentAsFrameworkElement.Loaded += OnContentLoaded;
        Closed += OnClosed;
    }

    /// <summary>
    /// Detaches the handlers attached in the constructor and Initialize before raising
    /// WindowClosed. Removing a handler that was never attached does nothing.
    /// </summary>
    private void OnClosed(object sender, WindowEventArgs args)
    {
        Closed -= OnClosed;
        Activated -= OnFirstActivated;
        ContentAsFrameworkElement.SizeChanged -= OnContentSizeChanged;
        ContentAsFrameworkElement.Loaded -= ResizeOnLoaded;
        ContentAsFrameworkElement.Loaded -= OnContentLoaded;

        _windowThemer.Dispose();
        WindowClosed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Method to auto resize window when is loaded
    /// </summary>
    private void ResizeOnLoaded(object sender, RoutedEventArgs e)
    {
        // RenderSize is in 96-DPI units; Resize applies the DPI scaling by default.
        Resize((int)this.Content.RenderSize.Width, (int)this.Content.RenderSize.Height);
    }

    private void OnContentLoaded(object sender, RoutedEventArgs e)
    {
        WindowLoaded?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Subscribe to MainWindow Content size changed (expanding / collapsing events for example)
    /// </summary>
    private void OnContentSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The display area is taken before the resize, so realignment uses the display the window
        // was on at its old size.
        var displayArea = DisplayArea.GetFromWindowId(WindowId, DisplayAreaFallback.Nearest);
        Resize((int)e.NewSize.Width, (int)e.NewSize.Height);
        Align(displayArea);
    }

    protected void ApplyTheme()
    {
        _windowThemer.Apply();
    }

    private void Align()
    {
        switch (_windowAligment)
        {
            case WindowAligment.Center:
                CenterToScreen();
                break;
            case WindowAligment.LeftDownCorner:
                MoveToCorner();
                break;
            case WindowAligment.None:
            default:
                break;
        }
    }

    private void Align(DisplayArea displayArea)
    {
        switch (_windowAligment)
        {
            case WindowAligment.Center:
                CenterToScreen(displayArea);
                break;
            case WindowAligment.LeftDownCorner:
                MoveToCorner(displayArea);
                break;
            case WindowAligment.None:
            default:
                break;
        }
    }

    protected enum WindowAligment
    {
        None,
        Center,
        LeftDownCorner
    }

    /// <summary>
    /// Method to perform one time initialization of the window
    /// </summary>
    private void OnFirstActivated(object sender, WindowActivatedEventArgs args)
    {
        // The first activation sets the flag and unsubscribes; any later call made before the
        // unsubscribe takes effect returns early.
        lock (_lock)
        {
            if (_firstActivationHandled)
            {
                return;
            }
            _firstActivationHandled = true;            
            Activated -= OnFirstActivated;
        }
    }

    /// <summary>
    /// Sets the client area, not the outer frame. For example, 600 by 300 at 144 DPI becomes 900 by
    /// 450 pixels; fractions are truncated.
    /// </summary>
    public void Resize(int width, int height, bool respectingDpiScalingFactor = true)
    {
        var scaleFactor = respectingDpiScalingFactor ? ScalingFactor() : 1;
        AppWindow.ResizeClient(new SizeInt32((int)(width * scaleFactor), (int)(height * scaleFactor)));
    }

    public void Show()
    {       
        // Toggling always-on-top on and back off leaves the flag as it was. Windows that are
        // already always-on-top skip the toggle.
        var presenter = AppWindow.Presenter as OverlappedPresenter;
        if (!presenter.IsAlwaysOnTop)
        {
            presenter.IsAlwaysOnTop = true;
            presenter.IsAlwaysOnTop = false;
        }
    
        PInvoke.ShowWindow(HWnd, SHOW_WINDOW_CMD.SW_SHOWNORMAL);  
        
        // Dirty hack to bring app bellow any fullscreen window
        User32.keybd_event(User32.VK.VK_LMENU, EKEY, User32.KEYEVENTF.KEYEVENTF_EXTENDEDKEY | User32.KEYEVENTF.KEYEVENTF_KEYUP, 0); // send "ALT"
        PInvoke.SetForegroundWindow(HWnd);        
    }

    public const int EKEY = 0x45;

    private float ScalingFactor()
    {
        var dpi = PInvoke.GetDpiForWindow(HWnd);
        return (float)dpi / DefaultDpi;
    }

    public void MoveToCorner()
    {
        var displayArea = DisplayArea.GetFromWindowId(WindowId, DisplayAreaFallback.Nearest);
        MoveToCorner(displayArea);
    }

    /// <summary>
    /// Places the window 5 pixels in from the right and bottom of the work area. For example, a
    /// 1920 by 1040 work area and a 400 by 300 window give (1515, 735).
    /// </summary>
    private void MoveToCorner(DisplayArea displayArea)
    {
        var preferredPosition = AppWindow.Position;
        preferredPosition.X = displayArea.WorkArea.Width - AppWindow.Size.Width - 5;
        preferredPosition.Y = displayArea.WorkArea.Height - AppWindow.Size.Height - 5;
        AppWindow.Move(preferredPosition);
    }

    public void CenterToScreen()
    {
        var displayArea = DisplayArea.GetFromWindowId(WindowId, DisplayAreaFallback.Nearest);
        CenterToScreen(displayArea);
    }

    /// <summary>
    /// Uses integer division. For example, a 1920 by 1040 work area and a 600 by 300 window give
    /// (660, 370).
    /// </summary>
    private void CenterToScreen(DisplayArea displayArea)
    {
        var preferredPosition = AppWindow.Position;
        preferredPosition.X = (displayArea.WorkArea.Width - AppWindow.Size.Width) / 2;
        preferredPosition.Y = (displayArea.WorkArea.Height - AppWindow.Size.Height) / 2;
        AppWindow.Move(preferredPosition);
    }

    public void UpdateTitleBarBackgroundColor()
    {
        // Only the dark theme changes the title bar, to black with alpha 1. The light theme keeps
        // the default colour.
        if (Microsoft.UI.Xaml.Application.Current.RequestedTheme == ApplicationTheme.Dark)
        {
            AppWindow.TitleBar.BackgroundColor = Windows.UI.Color.FromArgb(0x01, 0x00, 0x00, 0x00);
        }
    }

    /// <summary>
    /// https://github.com/microsoft/winui-gallery/blob/main/WinUIGallery/MainWindow.xaml.cs
    /// Set for rounded corners hack. Windows 10 Compatibility.
    /// </summary>
    public unsafe void SetRoundedBorderToWindow()
    {
        // Any failure of the DWM call is swallowed, so the window keeps its default corners.
        try
        {
            DWMWINDOWATTRIBUTE attribute = DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE;
            DWM_WINDOW_CORNER_PREFERENCE preference = DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_ROUND;

            PInvoke.DwmSetWindowAttribute(this.HWnd, attribute, &preference, (uint)Marshal.SizeOf<DWM_WINDOW_CORNER_PREFERENCE>());
        }
        catch
        {
            //unable to set round corners - no harm for app's functionality
        }
    }

    /// <summary>
    /// Mirrors the native DWM corner-preference values 0 to 3, so the enum's int size is the size
    /// passed to DwmSetWindowAttribute.
    /// </summary>
    private enum DWM_WINDOW_CORNER_PREFERENCE
    {
        DWMWCP_DEFAULT = 0,
        DWMWCP_DONOTROUND = 1,
        DWMWCP_ROUND = 2,
        DWMWCP_ROUNDSMALL = 3
    };

    /// <summary>
    /// Detaches the SizeChanged handler until the returned object is disposed, which reattaches it.
    /// If auto-resize is off, the returned disposable does nothing, so callers can always wrap
    /// their work in a using block.
    /// </summary>
    public IDisposable TemporarlyDisableAutoResizing()
    {
        if (_autoResize)
        {
            ContentAsFrameworkElement.SizeChanged -= OnContentSizeChanged;

            return new Nito.Disposables.AnonymousDisposable(() =>
            {
                //subscribe auto resize again on disposing
                ContentAsFrameworkElement.SizeChanged += OnContentSizeChanged;
            });
        }

        return new Nito.Disposables.AnonymousDisposable(null);
    }
}
