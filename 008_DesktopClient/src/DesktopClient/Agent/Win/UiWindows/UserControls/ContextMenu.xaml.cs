/*
 * Code-behind for a menu flyout whose content comes from its markup.
 */
using Microsoft.UI.Xaml.Controls;

namespace DesktopClient.Agent.Win.UiWindows.UserControls;

internal sealed partial class ContextMenu : MenuFlyout
{
    public ContextMenu()
    {
        InitializeComponent();
    }
}
