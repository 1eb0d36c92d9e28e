/*
 * Hosts a job interaction view model in a fixed-size window. It re-raises the model's property
 * changes on the UI thread and delays project search text before passing it to the model. Close
 * attempts are cancelled until the model raises InteractionFinished; that handler unhooks events,
 * disposes the search timer and closes through the dispatcher.
 */
using System;
using System.ComponentModel;
using System.Timers;
using CommunityToolkit.WinUI;
using DesktopClient.Agent.Library.Providers.UserErrorProviders;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Providers;
using Microsoft.Extensions.Options;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DesktopClient.Agent.Win.UiWindows;

internal partial class JobInteractionWindow : BaseWindow, INotifyPropertyChanged
{
    public JobInteractionViewModel Model { get; }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Delay timer for the search: each text change restarts it, so the model only sees the text
    /// 250 ms after typing pauses.
    /// </summary>
    private readonly System.Timers.Timer _projectSearchTimer = new(TimeSpan.FromMilliseconds(250));

    public JobInteractionWindow(IOptions<AppOptions> appOptions, ITranslationProvider translationProvider,
        InteractionUserErrorProvider interactionUserErrorProvider, JobInteractionViewModel jobInteractionViewModel)
    {
        Model = jobInteractionViewModel;
        Model.InteractionFinished += OnInteractionFinished;
        Model.Window = this;

        InitializeComponent();
        Initialize(appOptions.Value, translationProvider.GetTranslation("JobsInteraction.WindowTitle"),
            new Windows.Foundation.Size(710, 660), WindowAligment.Center, false, false, false, false, false);

        Closed += OnWindowClosed;

        // The selected index is the enum's numeric value, so the button order must match the enum
        // order.
        ProjectSearchPropertyRadioButtons.SelectedIndex = (int)Model.SearchProperty;
        ProjectSearchModeRadioButtons.SelectedIndex = (int)Model.SearchMode;
        Model.PropertyChanged += OnPropertyChanged;
        Model.ProcessingJobListChangedFinished += OnProcessingJobListChangedFinished;

        _projectSearchTimer.Elapsed += OnProjectSearchTimerElapsed;
    }

    private void OnProcessingJobListChangedFinished(object? sender, EventArgs e)
    {
        if(Model.AllJobsSelected)
        {
            JobListView.SelectAllSafe();
        }
    }

    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The model's change is re-raised as this window's own, queued on the UI thread so
        // bindings update there.
        DispatcherQueue.TryEnqueue(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.PropertyName)));
    }

    private void OnWindowClosed(object sender, WindowEventArgs args)
    {
        // Marking the close as handled cancels it, so the user cannot close the window while this
        // handler is attached.
        args.Handled = true;
    }

    private async void OnInteractionFinished(object? sender, EventArgs e)
    {
        // This handler must be removed before Close, or the close would be cancelled again.
        Closed -= OnWindowClosed;
        Model.InteractionFinished -= OnInteractionFinished;
        Model.PropertyChanged -= OnPropertyChanged;

        _projectSearchTimer.Stop();
        _projectSearchTimer.Dispose();

        await DispatcherQueue.EnqueueAsync(Close);
    }

    private void ProjectGrid_Loaded(object sender, RoutedEventArgs e)
    {
        ((FrameworkElement)sender).Tag = this;
    }

    private void ProjectSearchTextBox_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
    {
        _projectSearchTimer.Stop();
        _projectSearchTimer.Start();
    }

    private void OnProjectSearchTimerElapsed(object? sender, ElapsedEventArgs e)
    {
        // The timer restarts itself after each interval by default, so stopping it makes each
        // pause produce one search update.
        _projectSearchTimer.Stop();

        // The elapsed event runs on a thread-pool thread, so the text box is read on the UI
        // thread.
        DispatcherQueue.TryEnqueue(() =>
        {
            Model.ProjectSearch = ProjectSearchTextBox.Text;
        });
    }
}
