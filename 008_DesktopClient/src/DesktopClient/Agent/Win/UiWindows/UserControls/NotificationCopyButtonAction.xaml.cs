/*
 * Hosts a copy button; the string constructor passes its argument to CopyButton's
 * TextCopyToClipboard property, and the parameterless constructor leaves it unset.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DesktopClient.Agent.Win.UiWindows.UserControls;

public sealed partial class NotificationCopyButtonAction : UserControl
{
    public NotificationCopyButtonAction()
    {
        InitializeComponent();
    }

    public NotificationCopyButtonAction(string textToBeCopied)
    {
        InitializeComponent();

        CopyButton.TextCopyToClipboard = textToBeCopied;
    }
}
