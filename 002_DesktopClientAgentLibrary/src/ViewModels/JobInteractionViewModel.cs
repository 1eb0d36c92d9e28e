using System.Runtime.CompilerServices;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using DesktopClient.Agent.Library.Collections;
using DesktopClient.Agent.Library.Jobs;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.UserErrorProviders;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.Sources;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Shared.Models.Services.LocalJob;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.Jobs;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.ViewModels;

/// <summary>
/// Lets the user release or delete held jobs with an account and a project. For a server job the
/// list holds all the session's held jobs and follows the repository; an external (local) job is
/// only answered through PrintJobResponse. InteractionFinished is raised once the choice is done.
/// </summary>
public class JobInteractionViewModel : NotifyPropertyModel, IDisposable
{
    private readonly ILogger<JobInteractionViewModel> _logger;
    private readonly IUiThreadProvider _uiThreadProvider;
    private readonly RestClientApiV3PrintServer _restApiClient;
    private readonly AccountFormatter _accountFormatter;
    private readonly InteractionUserErrorProvider _interactionUserErrorProvider;
    private readonly Job _job;
    private readonly bool _external;
    private readonly ObjectListSearcher<Project, ProjectSearchArguments> _projectSearcher;
    private Dictionary<int, Queue> _queues = new();
    private string? _autoAccountReference;
    private int? _autoProjectId;
    private AccountViewModel? _selectedAccount;
    private Project? _selectedProject;
    private bool _allJobsSelected;
    private bool _isLoading;
    private bool _isProjectsProcessing;
    private bool _projectSearchOptionsVisible;
    private bool _interactionFinished;
    private bool _disposedValue;

    public event EventHandler? InteractionFinished;

    /// <summary>
    /// Raised on the UI thread after JobList was brought in line with the repository.
    /// </summary>
    public event EventHandler? ProcessingJobListChangedFinished;

    public IWindow? Window { get; set; }

    public UserSession UserSession { get; }

    public UserViewModel User { get; }

    public UiRangeObservableCollection<IListItemView> JobList { get; } = new();

    public AccountListDataSource AccountListDataSource { get; private set; } = null!;

    public ProjectListDataSource ProjectListDataSource { get; private set; } = null!;

    public bool NeedAccountSelection { get; private set; }

    public bool NeedProjectSelection { get; private set; }

    public bool InteractionNeeded => NeedAccountSelection || NeedProjectSelection;

    /// <summary>
    /// The answer for an external job; it starts as cancelled, so closing the window without a
    /// choice rejects the job.
    /// </summary>
    public PrintJobResponse? PrintJobResponse { get; private set; }

    /// <summary>
    /// Scripts the server returned for the released jobs, to be answered after the window closes.
    /// </summary>
    public JobScriptInteractionCollection? JobScriptCollection { get; private set; }

    public ICommand PrintCommand => new AsyncRelayCommand(PrintAsync, () => PrintButtonEnabled);

    public ICommand DeleteCommand => new AsyncRelayCommand(DeleteAsync, () => DeleteButtonEnabled);

    public ICommand SelectAllCommand => new RelayCommand<bool>(SelectAll);

    public ICommand SelectionChangedCommand => new RelayCommand(OnSelectionChanged);

    public ICommand UpdateProjectCommand => new AsyncRelayCommand<Project>(UpdateProjectAsync);

    public AccountViewModel? SelectedAccount
    {
        get => _selectedAccount;
        set => SetValue(ref _selectedAccount, value, nameof(SelectedAccount), nameof(PrintButtonEnabled));
    }

    public Project? SelectedProject
    {
        get => _selectedProject;
        set => SetValue(ref _selectedProject, value, nameof(SelectedProject), nameof(PrintButtonEnabled));
    }

    public bool AllJobsSelected
    {
        get => _allJobsSelected;
        private set => SetValue(ref _allJobsSelected, value);
    }

    public bool IsLoading
    {
        get => _isLoading;
        private set => SetValue(ref _isLoading, value, nameof(IsLoading), nameof(PrintButtonEnabled), nameof(DeleteButtonEnabled));
    }

    public bool IsProjectsProcessing
    {
        get => _isProjectsProcessing;
        private set => SetValue(ref _isProjectsProcessing, value);
    }

    public bool ProjectSearchOptionsVisible
    {
        get => _projectSearchOptionsVisible;
        set => SetValue(ref _projectSearchOptionsVisible, value);
    }

    /// <summary>
    /// The search text, mode and property live in the user's profile, so they are kept between
    /// windows; every change runs the project search again.
    /// </summary>
    public string ProjectSearch
    {
        get => UserSession.ProfileStorage.Value.ProjectSearch;
        set => SetSearchValue(() => UserSession.ProfileStorage.Value.ProjectSearch = value, ProjectSearch != value);
    }

    public SearchMode SearchMode
    {
        get => UserSession.ProfileStorage.Value.SearchMode;
        set => SetSearchValue(() => UserSession.ProfileStorage.Value.SearchMode = value, SearchMode != value);
    }

    public SearchProperty SearchProperty
    {
        get => UserSession.ProfileStorage.Value.SearchProperty;
        set => SetSearchValue(() => UserSession.ProfileStorage.Value.SearchProperty = value, SearchProperty != value);
    }

    public bool DeleteButtonEnabled => !IsLoading && JobList.Any(job => job.Selected);

    public bool PrintButtonEnabled => DeleteButtonEnabled
                                      && (!NeedAccountSelection || SelectedAccount is { IsLimitReached: false })
                                      && (!NeedProjectSelection || SelectedProject != null);

    private JobInteractionViewModel(
        ILogger<JobInteractionViewModel> logger,
        IUiThreadProvider uiThreadProvider,
        RestClientApiV3PrintServer restApiClient,
        AccountFormatter accountFormatter,
        InteractionUserErrorProvider interactionUserErrorProvider,
        UserSession userSession,
        Job job,
        bool external)
    {
        _logger = logger;
        _uiThreadProvider = uiThreadProvider;
        _restApiClient = restApiClient;
        _accountFormatter = accountFormatter;
        _interactionUserErrorProvider = interactionUserErrorProvider;
        _job = job;
        _external = external;
        UserSession = userSession;
        User = new UserViewModel(userSession.User);
        _projectSearcher = new ObjectListSearcher<Project, ProjectSearchArguments>(logger, SearchProjectsAsync);

        if (external)
        {
            PrintJobResponse = new PrintJobResponse { RejectReason = RejectReason.CanceledByUser, AccountReference = null };
        }
    }

    /// <summary>
    /// Loads what the job needs: accounts, projects and prices when the session has none yet, the
    /// queues of server jobs, and decides whether the user has to choose an account or a project.
    /// </summary>
    public static async Task<JobInteractionViewModel> CreateAsync(
        ILogger<JobInteractionViewModel> logger,
        IUiThreadProvider uiThreadProvider,
        RestClientApiV3PrintServer restApiClient,
        AccountFormatter accountFormatter,
        ServerConfigService serverConfigService,
        InteractionUserErrorProvider interactionUserErrorProvider,
        UserSession userSession,
        Job job,
        bool external)
    {
        var viewModel = new JobInteractionViewModel(logger, uiThreadProvider, restApiClient, accountFormatter, interactionUserErrorProvider, userSession, job, external);
        await viewModel.InitializeAsync(serverConfigService.ServerConfig.Projects.Enabled).ConfigureAwait(false);
        return viewModel;
    }

    private async Task InitializeAsync(bool projectsEnabled)
    {
        if (UserSession.AccountsRepository.Accounts == null || UserSession.ProjectsRepository.Projects == null)
        {
            await Task.WhenAll(UserSession.AccountsRepository.UpdateAsync(), UserSession.ProjectsRepository.UpdateAsync()).ConfigureAwait(false);
        }

        if (UserSession.User.PriceList == null)
        {
            await UserSession.UpdatePriceListAsync(CancellationToken.None).ConfigureAwait(false);
        }

        var jobs = _external ? [_job] : UserSession.JobRepository.GetJobs().ToList();
        if (!_external)
        {
            _queues = await UserSession.QueueRepository.GetQueuesAsync().ConfigureAwait(false);
        }

        UpdatePrices(jobs);

        var projects = UserSession.ProjectsRepository.Projects;
        var accounts = UserSession.AccountsRepository.Accounts;
        AccountListDataSource = new AccountListDataSource(_logger, _uiThreadProvider, accounts, _accountFormatter, _job);
        ProjectListDataSource = await ProjectListDataSource.CreateAsync(_logger, _uiThreadProvider, _projectSearcher, _restApiClient, projectsEnabled, projects).ConfigureAwait(false);
        ProjectListDataSource.DataUpdated += OnProjectsDataUpdated;

        var accountViewModels = AccountListDataSource.Data.Cast<IAccountViewModel>().ToList();
        NeedAccountSelection = _external
            ? Helpers.NeedAccountSelection(_job, accountViewModels)
            : Helpers.NeedAccountSelection(_job, _queues, accountViewModels);
        NeedProjectSelection = _external
            ? Helpers.NeedProjectSelection(_job, projects)
            : Helpers.NeedProjectSelection(_job, _queues, projects);

        Helpers.TryAutoPaymentAccountSelect(_job, accountViewModels, out _autoAccountReference);
        Helpers.TryAutoProjectSelect(_job, projects, projectsEnabled, out _autoProjectId);
        _autoAccountReference = _job.PaymentAccount ?? _autoAccountReference;
        _autoProjectId = _job.Project?.Id ?? _autoProjectId;

        JobList.ReplaceRange(jobs.Select(item => CreateJobViewModel(item, true)));
        AllJobsSelected = JobList.Count > 0;

        if (!_external)
        {
            UserSession.JobRepository.JobsChanged += OnJobsChanged;
        }

        if (!string.IsNullOrEmpty(ProjectSearch))
        {
            SearchProjects();
        }
    }

    private void UpdatePrices(IEnumerable<Job> jobs)
    {
        var priceList = UserSession.User.PriceList;
        if (priceList == null)
            return;

        foreach (var job in jobs.Where(job => job.PriceRange == null))
        {
            PriceCalculator.UpdateJobPrice(_logger, job, priceList);
        }
    }

    private JobViewModel CreateJobViewModel(Job job, bool selected) => new(job, _accountFormatter) { Selected = selected };

    /// <summary>
    /// Keeps the selection of the jobs still held; new jobs are selected when all were selected.
    /// An empty list ends the interaction.
    /// </summary>
    private void OnJobsChanged(object? sender, IEnumerable<Job> jobs)
    {
        var jobList = jobs.ToList();
        UpdatePrices(jobList);

        _ = _uiThreadProvider.InvokeAsync(() =>
        {
            var selectedIds = JobList.OfType<JobViewModel>().Where(job => job.Selected).Select(job => job.Id).ToHashSet();
            var allSelected = AllJobsSelected;

            JobList.ReplaceRange(jobList.Select(job => CreateJobViewModel(job, allSelected || selectedIds.Contains(job.Id))));
            OnSelectionChanged();
            ProcessingJobListChangedFinished?.Invoke(this, EventArgs.Empty);

            if (JobList.Count == 0)
            {
                FinishInteraction();
            }
        });
    }

    private void SelectAll(bool selectAll)
    {
        foreach (var job in JobList)
        {
            job.Selected = selectAll;
        }

        OnSelectionChanged();
    }

    private void OnSelectionChanged()
    {
        AllJobsSelected = JobList.Count > 0 && JobList.All(job => job.Selected);
        OnPropertyChangingChanged(nameof(PrintButtonEnabled), nameof(DeleteButtonEnabled));
    }

    private IEnumerable<Job> SelectedJobs => JobList.OfType<JobViewModel>().Where(job => job.Selected).Select(job => job.JobItem).ToList();

    /// <summary>
    /// Releases the jobs with the account and project that were chosen or picked automatically.
    /// </summary>
    public Task PrintWithoutUserInteractionAsync()
    {
        return PrintAsync([_job]);
    }

    private Task PrintAsync()
    {
        return PrintAsync(SelectedJobs);
    }

    private async Task PrintAsync(IEnumerable<Job> jobs)
    {
        var accountReference = SelectedAccount?.Reference ?? _autoAccountReference;
        var projectId = SelectedProject?.Id ?? _autoProjectId;

        if (_external)
        {
            PrintJobResponse = new PrintJobResponse
            {
                RejectReason = RejectReason.Ok,
                AccountReference = accountReference,
                ProjectId = projectId,
                UserId = UserSession.User.Id,
                UserName = UserSession.User.Username
            };
            FinishInteraction();
            return;
        }

        try
        {
            IsLoading = true;
            JobScriptCollection = await UserSession.JobRepository.Print(jobs, projectId, accountReference).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Printing jobs failed. | Error={Message}", ex.Message);
            await _interactionUserErrorProvider.ProcessExceptionOnPrintingJobs(Window, ex).ConfigureAwait(false);
        }
        finally
        {
            IsLoading = false;
        }

        FinishInteraction();
    }

    private async Task DeleteAsync()
    {
        if (_external)
        {
            FinishInteraction();
            return;
        }

        try
        {
            IsLoading = true;
            await UserSession.JobRepository.Delete(SelectedJobs).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Deleting jobs failed. | Error={Message}", ex.Message);
            await _interactionUserErrorProvider.ProcessExceptionOnDeletingJobs(Window, ex).ConfigureAwait(false);
        }
        finally
        {
            IsLoading = false;
        }

        FinishInteraction();
    }

    /// <summary>
    /// Saves the project's favourite flag, which the view has already toggled.
    /// </summary>
    private async Task UpdateProjectAsync(Project? project)
    {
        if (project == null)
            return;

        try
        {
            await _restApiClient.SetFavoriteProject(project.Id, project.Favorite).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Updating the favourite project failed. | ProjectId={ProjectId} | Error={Message}", project.Id, ex.Message);
            project.Favorite = !project.Favorite;
            await _interactionUserErrorProvider.ProcessExceptionOnSetProject(Window, ex).ConfigureAwait(false);
        }
    }

    private void SetSearchValue(Action setProfileValue, bool changed, [CallerMemberName] string propertyName = "")
    {
        if (!changed)
            return;

        OnPropertyChanging(propertyName);
        setProfileValue();
        OnPropertyChanged(propertyName);
        SearchProjects();
    }

    private void SearchProjects()
    {
        IsProjectsProcessing = true;
        ProjectListDataSource.DoSearch(new ProjectSearchArguments(ProjectSearch, SearchMode, SearchProperty));
    }

    private async Task<List<Project>> SearchProjectsAsync(int limit, ProjectSearchArguments arguments)
    {
        var projects = string.IsNullOrEmpty(arguments.Text)
            ? await _restApiClient.GetProjectsCollection(top: limit).ConfigureAwait(false)
            : await _restApiClient.GetProjectsCollection(arguments.Text, arguments.SearchMode, arguments.SearchProperty, top: limit).ConfigureAwait(false);
        return projects.Projects;
    }

    private void OnProjectsDataUpdated(object? sender, EventArgs e)
    {
        IsProjectsProcessing = false;
    }

    /// <summary>
    /// Raised once; later calls (a window closing after a command) do nothing.
    /// </summary>
    private void FinishInteraction()
    {
        if (_interactionFinished)
            return;

        _interactionFinished = true;
        InteractionFinished?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                UserSession.JobRepository.JobsChanged -= OnJobsChanged;
                if (ProjectListDataSource != null)
                {
                    ProjectListDataSource.DataUpdated -= OnProjectsDataUpdated;
                }
                _projectSearcher.Dispose();
            }

            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
