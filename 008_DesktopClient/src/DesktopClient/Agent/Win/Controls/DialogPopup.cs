/*
 * Shows a PopupMessage's title and text in a ContentDialog styled from app resources. It is either
 * a notice with one Close button and a type icon, or a Yes/No question. Both methods fill the
 * single dialog created in the constructor and await its result.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using DesktopClient.Agent.Library.PopupMessage;
using DesktopClient.Agent.Win.UiWindows;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DesktopClient.Agent.Win.Controls;

public class DialogPopup : PopupMessage
{
    private readonly ContentDialog _dialog;

    public DialogPopup(PopupMessageType type, string title, string text) : base(type, title, text)
    {
        _dialog = new ContentDialog { Style = Application.Current.Resources["CustomDefaultContentDialogStyle"] as Style, Title = Title };
    }

    public async Task<ContentDialogResult> ShowMessageDialogAsync(Window parent)
    {
        // ShowAsync needs the XamlRoot of the parent's content, so it is assigned before each
        // show.
        _dialog.XamlRoot = parent.Content.XamlRoot;
        _dialog.PrimaryButtonText = "Close";
        _dialog.DefaultButton = ContentDialogButton.Primary;
        _dialog.Content = new ContentDialogPage { TextContent = Text, DialogTypeIcon = GetDialogType() };
        return await _dialog.ShowAsync();
    }

    public async Task<ContentDialogResult> ShowYesNoQuestionDialogAsync(Window parent)
    {
        _dialog.XamlRoot = parent.Content.XamlRoot;
        _dialog.PrimaryButtonText = "Yes";
        _dialog.DefaultButton = ContentDialogButton.Primary;
        _dialog.SecondaryButtonText = "No";
        _dialog.Content = new ContentDialogPage { TextContent = Text };
        // Yes returns ContentDialogResult.Primary and No returns Secondary. The question shows no
        // type icon.
        return await _dialog.ShowAsync();
    }

    private DialogType GetDialogType()
    {
        switch (Type)
        {
            case PopupMessageType.Error:
                return DialogType.Error;
            case PopupMessageType.Info:
                return DialogType.Information;
            case PopupMessageType.Warning:
                return DialogType.Warning;
            // Any other type falls back to the information icon.
            default:
                return DialogType.Information;
        }
    }
}
