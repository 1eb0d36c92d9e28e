using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DesktopClient.Agent.Win.UiWindows.UserControls;

/// <summary>
/// The delete button used by the job windows; Click is raised with this control as sender.
/// </summary>
public sealed partial class DeleteButton : UserControl
{
    public event RoutedEventHandler? Click;

    public DeleteButton()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        Click?.Invoke(this, e);
    }
}
