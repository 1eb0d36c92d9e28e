using DesktopClient.Agent.Win.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DesktopClient.Agent.Win.UiWindows.UserControls;

/// <summary>
/// Shows InnerContent and disables it, or its whole window, while IsDisabled is true. Input comes
/// back no sooner than DisabledAtLeastFor after it was taken away, so short work does not flicker.
/// </summary>
public sealed partial class ControlDisabler : UserControl
{
    public static readonly DependencyProperty DisableWholeWindowProperty = DependencyProperty.Register(
        nameof(DisableWholeWindow), typeof(bool), typeof(ControlDisabler), new PropertyMetadata(false));

    public static readonly DependencyProperty IsDisabledProperty = DependencyProperty.Register(
        nameof(IsDisabled), typeof(bool), typeof(ControlDisabler), new PropertyMetadata(false, OnIsDisabledChanged));

    public static readonly DependencyProperty DisabledAtLeastForProperty = DependencyProperty.Register(
        nameof(DisabledAtLeastFor), typeof(TimeSpan), typeof(ControlDisabler), new PropertyMetadata(TimeSpan.Zero));

    public static readonly DependencyProperty InnerContentProperty = DependencyProperty.Register(
        nameof(InnerContent), typeof(UIElement), typeof(ControlDisabler), new PropertyMetadata(null));

    private ControlDisablerWithDelayedEnabling? _disabler;
    private bool _enabling;

    public ControlDisabler()
    {
        InitializeComponent();
        // Disabling needs the element in a live tree, so a value set before loading applies here.
        Loaded += (_, _) => UpdateDisabledState();
    }

    public bool DisableWholeWindow
    {
        get => (bool)GetValue(DisableWholeWindowProperty);
        set => SetValue(DisableWholeWindowProperty, value);
    }

    public bool IsDisabled
    {
        get => (bool)GetValue(IsDisabledProperty);
        set => SetValue(IsDisabledProperty, value);
    }

    public TimeSpan DisabledAtLeastFor
    {
        get => (TimeSpan)GetValue(DisabledAtLeastForProperty);
        set => SetValue(DisabledAtLeastForProperty, value);
    }

    public UIElement? InnerContent
    {
        get => (UIElement?)GetValue(InnerContentProperty);
        set => SetValue(InnerContentProperty, value);
    }

    private static void OnIsDisabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ControlDisabler)d).UpdateDisabledState();
    }

    private async void UpdateDisabledState()
    {
        // While a delayed enabling runs, the state is checked again once it has finished.
        if (_enabling)
        {
            return;
        }

        if (IsDisabled && _disabler is null && IsLoaded)
        {
            _disabler = new ControlDisablerWithDelayedEnabling(this, DisableWholeWindow, DisabledAtLeastFor);
        }
        else if (!IsDisabled && _disabler is not null)
        {
            _enabling = true;
            await _disabler.DisposeAsync();
            _disabler = null;
            _enabling = false;

            // IsDisabled may have turned true again while enabling was delayed.
            UpdateDisabledState();
        }
    }
}
