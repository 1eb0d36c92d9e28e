using DesktopClient.Agent.Library.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DesktopClient.Agent.Win.UiWindows.UserControls;

/// <summary>
/// Name, details and properties of the job a window asks about.
/// </summary>
public sealed partial class JobInfoPanel : UserControl
{
    public static readonly DependencyProperty JobProperty = DependencyProperty.Register(
        nameof(Job), typeof(JobViewModel), typeof(JobInfoPanel), new PropertyMetadata(null));

    public JobInfoPanel()
    {
        InitializeComponent();
    }

    public JobViewModel? Job
    {
        get => (JobViewModel?)GetValue(JobProperty);
        set => SetValue(JobProperty, value);
    }
}
