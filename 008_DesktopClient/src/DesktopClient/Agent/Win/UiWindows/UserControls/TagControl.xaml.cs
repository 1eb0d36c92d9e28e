/*
 * Code-behind for a user control whose only state is Text, a bindable string dependency property
 * that defaults to null.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DesktopClient.Agent.Win.UiWindows.UserControls;

public sealed partial class TagControl
{
    /// <summary>
    /// The registration under the name Text is what XAML bindings target. The CLR property below
    /// only wraps GetValue and SetValue.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text),
        typeof(string),
        typeof(TagControl),
        new PropertyMetadata(default(string)));

    public TagControl()
    {
        InitializeComponent();
    }

    public string? Text
    {
        get => (string?)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
}
