using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DesktopClient.Agent.Win.UiWindows.UserControls;

/// <summary>
/// A text with a progress ring before it; the ring shows unless ProgressRingVisibility hides it.
/// </summary>
public sealed partial class LabelWithProgressRing : UserControl
{
    public static readonly DependencyProperty ProgressRingVisibilityProperty = DependencyProperty.Register(
        nameof(ProgressRingVisibility), typeof(Visibility), typeof(LabelWithProgressRing), new PropertyMetadata(Visibility.Visible));

    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(LabelWithProgressRing), new PropertyMetadata(null));

    public LabelWithProgressRing()
    {
        InitializeComponent();
    }

    public Visibility ProgressRingVisibility
    {
        get => (Visibility)GetValue(ProgressRingVisibilityProperty);
        set => SetValue(ProgressRingVisibilityProperty, value);
    }

    public string? Text
    {
        get => (string?)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
}
