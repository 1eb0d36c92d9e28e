/*
 * Temporarily disables a XAML element's input controls, and optionally its whole window, from
 * construction until the first Dispose. The constructor walks the visual tree and records each
 * control's IsEnabled value or IsEnabled binding. It then sets IsEnabled to false and dims the
 * element's opacity. In whole-window mode it also turns off maximize, minimize and resize and
 * grays the system-menu Close item. All saved values sit in one ControlSettings struct, which
 * RestoreWindow reads back.
 */
using System.Runtime.InteropServices;
using Microsoft;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;
using Button = Microsoft.UI.Xaml.Controls.Button;
using ContentDialog = Microsoft.UI.Xaml.Controls.ContentDialog;
using Control = Microsoft.UI.Xaml.Controls.Control;
using Grid = Microsoft.UI.Xaml.Controls.Grid;
using NavigationView = Microsoft.UI.Xaml.Controls.NavigationView;
using ProgressRing = Microsoft.UI.Xaml.Controls.ProgressRing;
using TextBox = Microsoft.UI.Xaml.Controls.TextBox;
using Window = Microsoft.UI.Xaml.Window;

namespace DesktopClient.Agent.Win.Controls;

internal class ControlDisabler : IDisposable, IAsyncDisposable
{
    private bool _disposedValue;
    private readonly FrameworkElement _frameworkElement;
    private readonly double _disabledOpacity;
    private readonly Action? _onWindowDisabling;
    private readonly Action? onControlEnabled;
    /// <summary>
    /// DisableControl fills this struct and DisableWindowControls extends it through ref, so
    /// control states and window flags are restored from the same place.
    /// </summary>
    private ControlSettings _originalControlSettings;
    /// <summary>
    /// Set by the Unloaded handler. Once true, RestoreWindowControls returns early, while controls
    /// and opacity are still restored.
    /// </summary>
    private bool _frameworkElementUnloaded;
    private readonly bool _disableWholeWindow;

    /// <summary>
    /// Shorthand with no callbacks. disabledOpacity defaults to 0.7, so disabled content stays 70%
    /// opaque.
    /// </summary>
    public ControlDisabler(FrameworkElement window, bool disableWindowControls, double disabledOpacity = 0.7) : this(window, disableWindowControls, null, null, disabledOpacity) { }

    public ControlDisabler(FrameworkElement frameworkElement, bool disableWholeWindow, Action? onWindowDisabling, Action? onWindowEnabled, double disabledOpacity = 0.7)
    {
        _onWindowDisabling = onWindowDisabling;
        this.onControlEnabled = onWindowEnabled;
        // In whole-window mode the passed element is only used to reach its XamlRoot. The root
        // content becomes the target, so every control in the window is disabled and dimmed.
        _frameworkElement = disableWholeWindow ? (FrameworkElement)frameworkElement.XamlRoot.Content : frameworkElement;
        _disabledOpacity = disabledOpacity;
        _disableWholeWindow = disableWholeWindow;
        // Disabling happens at once, so the instance's lifetime, such as a using block, is the
        // disabled period.
        DisableControl();
        _frameworkElement.Unloaded += OnUnloaded;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _frameworkElement.Unloaded -= OnUnloaded;
        _frameworkElementUnloaded = true;
    }

    private void DisableControl()
    {
        _onWindowDisabling?.Invoke();
        var control2IsEnabled = new Dictionary<Control, ControlIsEnabledProperty>();
        // Controls are collected first and disabled afterwards, so each saved IsEnabled value is
        // the one from before this call.
        GetInputElements(_frameworkElement, ref control2IsEnabled);
        foreach ((Control control, _) in control2IsEnabled)
        {
            control.SetValue(Control.IsEnabledProperty, false);
        }

        _originalControlSettings = new ControlSettings
        {
            Control2IsEnabled = control2IsEnabled,
            ContentOpacity = _frameworkElement?.Opacity
        };

        if (_disableWholeWindow)
        {
            DisableWindowControls(ref _originalControlSettings);
        }

        if (_frameworkElement != null)
            _frameworkElement.Opacity = _disabledOpacity;
    }

    private (AppWindow? appWindow, HWND windowHandle) GetAppWindowAndHWnd()
    {
        // With no XamlRoot or island environment, the null result makes both window methods return
        // without changes.
        var appWindowId = _frameworkElement.XamlRoot?.ContentIslandEnvironment?.AppWindowId;
        if (appWindowId == null)
        {
            return new(null, new());
        }

        var appWindow = AppWindow.GetFromWindowId(appWindowId.Value);
        var hWnd = new HWND((nint)appWindow.Id.Value);
        return new(appWindow, hWnd);
    }

    private unsafe void DisableWindowControls(ref ControlSettings originalWindowSettings)
    {
        (AppWindow? appWindow, HWND windowHandle) = GetAppWindowAndHWnd();
        if (appWindow == null)
        {
            return;
        }

        var overlappedPresenter = appWindow.Presenter as OverlappedPresenter;
        var systemMenu = PInvoke.GetSystemMenu(windowHandle, false);
        var menuItemInfo = new MENUITEMINFOW
        {
            cbSize = (uint)Marshal.SizeOf<MENUITEMINFOW>(),
            fMask = MENU_ITEM_MASK.MIIM_STATE,
        };
        // The false argument looks SC_CLOSE up by command id, not by position. Only the state
        // field is filled because fMask is MIIM_STATE.
        var menuResult = PInvoke.GetMenuItemInfo(systemMenu, PInvoke.SC_CLOSE, false, &menuItemInfo);

        // A zero result means the lookup failed. Null then makes RestoreWindowControls leave the
        // Close item as it is.
        MENU_ITEM_STATE? menuItemState = menuResult != 0 ? menuItemInfo.fState : null;
        originalWindowSettings.IsMaximizable = overlappedPresenter.IsMaximizable;
        originalWindowSettings.IsMinimizable = overlappedPresenter.IsMinimizable;
        originalWindowSettings.IsResizable = overlappedPresenter.IsResizable;
        // The lifted & keeps null as null. Otherwise it clears the DEFAULT bit, so a saved state
        // of MFS_DEFAULT alone is restored as 0.
        originalWindowSettings.MenuItemState = menuItemState & ~MENU_ITEM_STATE.MFS_DEFAULT; // remove DEFAULT

        overlappedPresenter.IsMaximizable = false;
        overlappedPresenter.IsMinimizable = false;
        overlappedPresenter.IsResizable = false;

        // The whole state is overwritten with MFS_GRAYED alone, disabling Close in the system
        // menu.
        menuItemInfo.fState = MENU_ITEM_STATE.MFS_GRAYED;
        PInvoke.SetMenuItemInfo(systemMenu, PInvoke.SC_CLOSE, false, &menuItemInfo);
    }

    private struct ControlIsEnabledProperty
    {
        public bool IsEnabled { get; set; }
        public Binding Binding { get; set; }
    }

    /// <summary>
    /// A depth-first walk that stops at the first Control on each branch, so controls inside
    /// another control are not recorded separately. A ProgressRing is not recorded, but its
    /// children are still searched.
    /// </summary>
    private void GetInputElements(object parent, ref Dictionary<Control, ControlIsEnabledProperty> control2IsEnabled)
    {
        if (parent is FrameworkElement frameworkElement)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(frameworkElement); i++)
            {
                var child = VisualTreeHelper.GetChild(frameworkElement, i);
                if (child is not ProgressRing)
                {
                    if (child is Control control)
                    {
                        var bindingExpression = control.GetBindingExpression(Control.IsEnabledProperty);
                        // ParentBinding is kept because setting IsEnabled locally replaces a
                        // binding. On restore the binding is reapplied instead of the boolean.
                        control2IsEnabled.Add(control, new ControlIsEnabledProperty { Binding = bindingExpression?.ParentBinding, IsEnabled = control.IsEnabled });
                        continue;
                    }
                }

                GetInputElements(child, ref control2IsEnabled);
            }
        }
    }



    private unsafe void RestoreWindowControls()
    {
        // Once the element has unloaded, the presenter and system menu are left as they are.
        if (_frameworkElementUnloaded)
        {
            return;
        }
        (AppWindow? appWindow, HWND windowHandle) = GetAppWindowAndHWnd();
        if (appWindow == null)
        {
            return;
        }

        var overlappedPresenter = appWindow.Presenter as OverlappedPresenter;
        var systemMenu = PInvoke.GetSystemMenu(windowHandle, false);
        if (_originalControlSettings.MenuItemState != null)
        {
            var menuItemInfo = new MENUITEMINFOW
            {
                cbSize = (uint)Marshal.SizeOf<MENUITEMINFOW>(),
                fState = _originalControlSettings.MenuItemState.Value,
                fMask = MENU_ITEM_MASK.MIIM_STATE,
            };
            PInvoke.SetMenuItemInfo(systemMenu, PInvoke.SC_CLOSE, false, &menuItemInfo);
        }

        overlappedPresenter.IsMaximizable = _originalControlSettings.IsMaximizable;
        overlappedPresenter.IsResizable = _originalControlSettings.IsResizable;
        overlappedPresenter.IsMinimizable = _originalControlSettings.IsMinimizable;
    }

    private void RestoreWindow()
    {
        if (_disableWholeWindow)
        {
            RestoreWindowControls();
        }

        // Bound controls get their binding back so they follow their source again. Unbound
        // controls get their saved value.
        foreach ((Control control, ControlIsEnabledProperty settings) in _originalControlSettings.Control2IsEnabled)
        {
            if (settings.Binding == null)
            {
                control.IsEnabled = settings.IsEnabled;
            }
            else
            {
                control.SetBinding(Control.IsEnabledProperty, settings.Binding);
            }
        }

        if (_originalControlSettings.ContentOpacity != null)
        {
            _frameworkElement.Opacity = _originalControlSettings.ContentOpacity.Value;
        }

        onControlEnabled?.Invoke();
    }

    private struct ControlSettings
    {
        public bool IsMaximizable { get; set; }
        public bool IsMinimizable { get; set; }
        public bool IsResizable { get; set; }

        public MENU_ITEM_STATE? MenuItemState { get; set; }
        public Dictionary<Control, ControlIsEnabledProperty> Control2IsEnabled { get; set; }
        public double? ContentOpacity { get; set; }
    }

    /// <summary>
    /// Only the first call restores anything. The disposing-false path only sets the flag.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                RestoreWindow();
            }
            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Restoring is synchronous, so the async form calls Dispose and returns a completed task.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        Dispose();
        return ValueTask.CompletedTask;
    }
}
