using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Win.Converters;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DesktopClient.Agent.Win.UiWindows.UserControls;

/// <summary>
/// One line of job properties: pages, copies, colour, sides, paper and price.
/// </summary>
public sealed partial class JobDetails : UserControl
{
    public static readonly DependencyProperty JobProperty = DependencyProperty.Register(
        nameof(Job), typeof(JobViewModel), typeof(JobDetails), new PropertyMetadata(null));

    public JobDetails()
    {
        InitializeComponent();
    }

    public JobViewModel? Job
    {
        get => (JobViewModel?)GetValue(JobProperty);
        set => SetValue(JobProperty, value);
    }

    private static string ColorText(JobViewModel? job)
    {
        return job is null ? string.Empty : Translate(job.Color ? "JobDetails.Color.ToolTip" : "JobDetails.Monochrome.ToolTip");
    }

    /// <summary>
    /// An unknown side count shows nothing.
    /// </summary>
    private static string DuplexText(JobViewModel? job)
    {
        return job?.Duplex switch
        {
            true => Translate("JobDetails.Duplex"),
            false => Translate("JobDetails.Simplex"),
            null => string.Empty,
        };
    }

    private static string PaperText(JobViewModel? job)
    {
        return job?.Paper.ToString() ?? string.Empty;
    }

    private static string Translate(string key)
    {
        return LocalizedStringConverter.TranslationProvider?.GetTranslation(key) ?? string.Empty;
    }
}
