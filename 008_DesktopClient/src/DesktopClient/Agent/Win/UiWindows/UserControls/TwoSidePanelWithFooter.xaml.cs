/*
 * Code-behind for a user control with left and right content areas, a footer and loading content.
 * Every setting is a dependency property, so XAML can bind it, and each CLR property only wraps
 * GetValue and SetValue. Panel widths are kept as strings defaulting to "*", and ToGridLength
 * turns such a string into a GridLength.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DesktopClient.Agent.Win.UiWindows.UserControls;

public sealed partial class TwoSidePanelWithFooter
{
    /// <summary>
    /// Defaults to false, so the control starts in its non-loading state.
    /// </summary>
    public static readonly DependencyProperty IsLoadingProperty =
        DependencyProperty.Register(nameof(IsLoading), typeof(bool), typeof(TwoSidePanelWithFooter), new PropertyMetadata(false));

    /// <summary>
    /// Stored as a string rather than a GridLength. The default "*" means one star share of the
    /// width.
    /// </summary>
    public static readonly DependencyProperty LeftPanelWidthProperty =
        DependencyProperty.Register(nameof(LeftPanelWidth), typeof(string), typeof(TwoSidePanelWithFooter), new PropertyMetadata("*"));

    /// <summary>
    /// Registered under the name RightPanelWidth, which is the name XAML sees. The field name
    /// differs, and the wrapper property reads it directly.
    /// </summary>
    public static readonly DependencyProperty RightPanelColumnWidthProperty =
        DependencyProperty.Register(nameof(RightPanelWidth), typeof(string), typeof(TwoSidePanelWithFooter), new PropertyMetadata("*"));

    public static readonly DependencyProperty LeftPanelContentProperty =
        DependencyProperty.Register(nameof(LeftPanelContent), typeof(UIElement), typeof(TwoSidePanelWithFooter), new PropertyMetadata(null));

    public static readonly DependencyProperty RightPanelContentProperty =
        DependencyProperty.Register(nameof(RightPanelContent), typeof(UIElement), typeof(TwoSidePanelWithFooter), new PropertyMetadata(null));

    public static readonly DependencyProperty FooterContentProperty =
        DependencyProperty.Register(nameof(FooterContent), typeof(UIElement), typeof(TwoSidePanelWithFooter), new PropertyMetadata(null));

    /// <summary>
    /// Null by default, so nothing is shown for the loading state unless content is supplied.
    /// </summary>
    public static readonly DependencyProperty LoadingContentProperty =
        DependencyProperty.Register(nameof(LoadingContent), typeof(UIElement), typeof(TwoSidePanelWithFooter), new PropertyMetadata(null));

    public TwoSidePanelWithFooter()
    {
        InitializeComponent();
    }

    public bool IsLoading
    {
        get => (bool)GetValue(IsLoadingProperty);
        set => SetValue(IsLoadingProperty, value);
    }

    public string LeftPanelWidth
    {
        get => (string)GetValue(LeftPanelWidthProperty);
        set => SetValue(LeftPanelWidthProperty, value);
    }

    public string RightPanelWidth
    {
        get => (string)GetValue(RightPanelColumnWidthProperty);
        set => SetValue(RightPanelColumnWidthProperty, value);
    }

    public UIElement? LeftPanelContent
    {
        get => (UIElement?)GetValue(LeftPanelContentProperty);
        set => SetValue(LeftPanelContentProperty, value);
    }

    public UIElement? RightPanelContent
    {
        get => (UIElement?)GetValue(RightPanelContentProperty);
        set => SetValue(RightPanelContentProperty, value);
    }

    public UIElement? LoadingContent
    {
        get => (UIElement?)GetValue(LoadingContentProperty);
        set => SetValue(LoadingContentProperty, value);
    }

    public UIElement? FooterContent
    {
        get => (UIElement?)GetValue(FooterContentProperty);
        set => SetValue(FooterContentProperty, value);
    }

    /// <summary>
    /// Turns a width string into a column width: "*" or "2*" are star sizes, a number is pixels.
    /// </summary>
    private static GridLength ToGridLength(string? width)
    {
        // Null, blank, or a bare "*" all become one star share.
        if (string.IsNullOrWhiteSpace(width) || width == "*")
        {
            return new GridLength(1, GridUnitType.Star);
        }

        // A trailing "*" means star sizing with the prefix as weight, so "2*" becomes 2 star. Any
        // other string is pixels, so "120" becomes 120 px. InvariantCulture parses "1.5" the same
        // in every locale. Non-numeric input such as "auto" throws FormatException.
        return width.EndsWith('*')
            ? new GridLength(double.Parse(width[..^1], System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star)
            : new GridLength(double.Parse(width, System.Globalization.CultureInfo.InvariantCulture));
    }
}
