using DesktopClient.Agent.Library.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DesktopClient.Agent.Win.UiWindows.UserControls;

/// <summary>
/// Window footer: the signed-in user on the left, an optional delete button and the confirm button
/// on the right. The windows hook ConfirmButtonClick and DeleteButtonClick to their commands.
/// </summary>
public sealed partial class FooterWithButtons : UserControl
{
    public static readonly DependencyProperty DeleteButtonVisibilityProperty = DependencyProperty.Register(
        nameof(DeleteButtonVisibility), typeof(Visibility), typeof(FooterWithButtons), new PropertyMetadata(Visibility.Collapsed));

    public static readonly DependencyProperty IsConfirmButtonEnabledProperty = DependencyProperty.Register(
        nameof(IsConfirmButtonEnabled), typeof(bool), typeof(FooterWithButtons), new PropertyMetadata(true));

    public static readonly DependencyProperty LoggedUserProperty = DependencyProperty.Register(
        nameof(LoggedUser), typeof(UserViewModel), typeof(FooterWithButtons), new PropertyMetadata(null));

    public static readonly DependencyProperty ConfirmButtonContentProperty = DependencyProperty.Register(
        nameof(ConfirmButtonContent), typeof(UIElement), typeof(FooterWithButtons), new PropertyMetadata(null));

    public static readonly DependencyProperty IsDeleteButtonEnabledProperty = DependencyProperty.Register(
        nameof(IsDeleteButtonEnabled), typeof(bool), typeof(FooterWithButtons), new PropertyMetadata(true));

    public event RoutedEventHandler? ConfirmButtonClick;

    public event RoutedEventHandler? DeleteButtonClick;

    public FooterWithButtons()
    {
        InitializeComponent();
    }

    public Visibility DeleteButtonVisibility
    {
        get => (Visibility)GetValue(DeleteButtonVisibilityProperty);
        set => SetValue(DeleteButtonVisibilityProperty, value);
    }

    public bool IsConfirmButtonEnabled
    {
        get => (bool)GetValue(IsConfirmButtonEnabledProperty);
        set => SetValue(IsConfirmButtonEnabledProperty, value);
    }

    public UserViewModel? LoggedUser
    {
        get => (UserViewModel?)GetValue(LoggedUserProperty);
        set => SetValue(LoggedUserProperty, value);
    }

    public UIElement? ConfirmButtonContent
    {
        get => (UIElement?)GetValue(ConfirmButtonContentProperty);
        set => SetValue(ConfirmButtonContentProperty, value);
    }

    public bool IsDeleteButtonEnabled
    {
        get => (bool)GetValue(IsDeleteButtonEnabledProperty);
        set => SetValue(IsDeleteButtonEnabledProperty, value);
    }

    private void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        ConfirmButtonClick?.Invoke(this, e);
    }

    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        DeleteButtonClick?.Invoke(this, e);
    }
}
