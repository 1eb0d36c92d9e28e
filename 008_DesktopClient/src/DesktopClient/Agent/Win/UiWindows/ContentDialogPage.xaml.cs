using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace DesktopClient.Agent.Win.UiWindows;

/// <summary>
/// Body of the message and question dialogs: the text, and the type icon when a type was given.
/// The properties are read once when the page loads, so they are set in the object initializer.
/// </summary>
public sealed partial class ContentDialogPage : Page
{
    private DialogType _dialogTypeIcon;

    public ContentDialogPage()
    {
        InitializeComponent();
    }

    public string TextContent { get; set; } = string.Empty;

    public DialogType DialogTypeIcon
    {
        get => _dialogTypeIcon;
        set
        {
            _dialogTypeIcon = value;
            IsIconVisible = true;
        }
    }

    /// <summary>
    /// The system critical, caution and attention colours of the current theme.
    /// </summary>
    public Brush DialogTypeIconColor => (Brush)Application.Current.Resources[DialogTypeIcon switch
    {
        DialogType.Error => "SystemFillColorCriticalBrush",
        DialogType.Warning => "SystemFillColorCautionBrush",
        _ => "SystemFillColorAttentionBrush",
    }];

    /// <summary>
    /// Question dialogs set no type and show no icon.
    /// </summary>
    private bool IsIconVisible { get; set; }
}
