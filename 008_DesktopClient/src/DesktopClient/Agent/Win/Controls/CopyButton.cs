/*
 * A Button that, when clicked, plays its template's success animation and puts its
 * TextCopyToClipboard string on the clipboard as text.
 */
using Windows.ApplicationModel.DataTransfer;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;

namespace DesktopClient.Agent.Win.Controls;

public sealed class CopyButton : Button
{
    public static readonly DependencyProperty TextCopyToClipboardProperty = DependencyProperty.Register("TextCopyToClipboard", typeof(string), typeof(CopyButton), new PropertyMetadata(null));

    public string TextCopyToClipboard
    {
        get => (string)GetValue(TextCopyToClipboardProperty);
        set => SetValue(TextCopyToClipboardProperty, value);
    }

    public CopyButton()
    {
        // Makes the framework apply the default style keyed to CopyButton.
        DefaultStyleKey = typeof(CopyButton);
    }

    private void CopyButton_Click(object sender, RoutedEventArgs e)
    {
        // Copying depends on the template: without a Storyboard named
        // CopyToClipboardSuccessAnimation, the click does nothing.
        if (GetTemplateChild("CopyToClipboardSuccessAnimation") is Storyboard animation)
        {
            animation.Begin();

            var dataPackage = new DataPackage();
            dataPackage.SetText(TextCopyToClipboard);
            Clipboard.SetContent(dataPackage);
        }
    }

    protected override void OnApplyTemplate()
    {
        // Removing the handler first keeps a reapplied template from attaching it twice.
        Click -= CopyButton_Click;
        base.OnApplyTemplate();
        Click += CopyButton_Click;
    }

}
