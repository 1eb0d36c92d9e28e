/*
 * Adapts the shared job interaction view model for the Mac views, forwarding nearly every
 * property, event and command to BaseModel and adding what the bindings need. It wraps the job
 * list once in a collection that turns each item into a JobModel, and it builds new data source
 * and user wrappers on every read. It also turns the search mode and search property enums into
 * boolean flags with grouped change notices. Selection changes and the base model's job list
 * processing both refresh the localizations object, and the event hook made in the constructor is
 * removed in Dispose.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Agent.Mac.Collections;
using DesktopClient.Agent.Mac.Windows.JobInteraction.Tables;
using DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;
using DesktopClient.Shared.RestApi.Models;

namespace DesktopClient.Agent.Mac.ViewModels;

public sealed class JobInteractionViewModel : ViewModel<Library.ViewModels.JobInteractionViewModel>
{
    /// <summary>
    /// Shared by every JobModel that CreateJob builds for the job list.
    /// </summary>
    private readonly LocalizationsJobDetailsModel _localizationsJobDetailsModel;
    
    public IWindow Window
    {
        get => BaseModel.Window;
        set => BaseModel.Window = value;
    }
    
    [ExportExtended("Localizations")]
    public LocalizationsJobInteractionModel Localizations { get; }
    
    /// <summary>
    /// Each read of either data source builds a new wrapper around the base model's source, so two
    /// reads give two distinct objects; keep the instance if identity matters.
    /// </summary>
    public ProjectListDataSource ProjectListDataSource => new (BaseModel.ProjectListDataSource);
    public AccountListDataSource AccountListDataSource => new (BaseModel.AccountListDataSource);

    public JobInteractionViewModel(
        Func<JobInteractionViewModel, LocalizationsJobInteractionModel> createLocalizations, 
        LocalizationsJobDetailsModel localizationsJobDetailsModel,
        Library.ViewModels.JobInteractionViewModel baseViewModel
    ) : base(baseViewModel)
    {
        // The factory receives this instance before _localizationsJobDetailsModel, the job list
        // and the event hook are set, so during the call these are still null or unhooked.
        Localizations = createLocalizations(this);
        _localizationsJobDetailsModel = localizationsJobDetailsModel;
        
        // Removed again in Dispose; until then the base model's delegate keeps this instance
        // reachable.
        BaseModel.ProcessingJobListChangedFinished += OnProcessingJobListChangedFinished;
        // Built once; CreateJob converts each base list item into a JobModel for the views.
        JobList = new ObservableCollection<IListItemView, JobModel>(BaseModel.JobList, CreateJob);
    }
    
    /// <summary>
    /// Handlers are added to and removed from the base model's event directly, and nothing is
    /// stored here.
    /// </summary>
    public event EventHandler InteractionFinished
    {
        add => BaseModel.InteractionFinished += value;
        remove => BaseModel.InteractionFinished -= value;
    }

    private void OnProcessingJobListChangedFinished(object sender, EventArgs e)
    {
        Localizations.UpdateLocalizations();
    }

    protected override void OnPropertyChanging(object sender, System.ComponentModel.PropertyChangingEventArgs e)
    {
        base.OnPropertyChanging(sender, e);

        // IsLoading is computed from IsProjectsProcessing, so a change of that property is also
        // announced as a change of IsLoading; OnPropertyChanged repeats the pairing so observers
        // get both the before and the after notice.
        switch (e.PropertyName)
        {
            case nameof(IsProjectsProcessing):
                base.OnPropertyChanging(sender, new (nameof(IsLoading)));
                break;
        }
    }
    
    protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(sender, e);

        switch (e.PropertyName)
        {
            case nameof(IsProjectsProcessing):
                base.OnPropertyChanged(sender, new (nameof(IsLoading)));
                break;
        }
    }

    /// <summary>
    /// True while either projects are processing or the base model reports loading, e.g. false and
    /// true give true.
    /// </summary>
    [ExportExtended("IsLoading")]
    public bool IsLoading => BaseModel.IsProjectsProcessing || BaseModel.IsLoading;

    [ExportExtended("ProjectSearchOptionsVisible")]
    public bool ProjectSearchOptionsVisible
    {
        get => BaseModel.ProjectSearchOptionsVisible;
        set => BaseModel.ProjectSearchOptionsVisible = value;
    }

    [ExportExtended("AllJobsSelected")]
    public bool AllJobsSelected => BaseModel.AllJobsSelected;
    
    public AccountViewModel SelectedAccount
    {
        get => BaseModel.SelectedAccount;
        set => BaseModel.SelectedAccount = value;
    }

    public Project SelectedProject
    {
        get => BaseModel.SelectedProject;
        set => BaseModel.SelectedProject = value;
    }
    
    [ExportExtended("ProjectSearch")]
    public string ProjectSearch
    {
        get => BaseModel.ProjectSearch;
        set => BaseModel.ProjectSearch = value;
    }
    
    [ExportExtended("SearchMode")]
    public SearchMode SearchMode
    {
        get => BaseModel.SearchMode;
        set => BaseModel.SearchMode = value;
    }
    
    [ExportExtended("SearchProperty")]
    public SearchProperty SearchProperty
    {
        get => BaseModel.SearchProperty;
        set => BaseModel.SearchProperty = value;
    }

    public Library.SessionManagment.UserSession UserSession => BaseModel.UserSession;

    /// <summary>
    /// When the command cannot execute nothing happens and the localizations stay as they are;
    /// otherwise the localizations refresh after the selection is handled.
    /// </summary>
    public void SelectionChanged()
    {
        if (BaseModel.SelectionChangedCommand.CanExecute(null))
        {
            BaseModel.SelectionChangedCommand.Execute(null);
            Localizations.UpdateLocalizations();
        }
    }

    public void DeleteCommand()
    {
        if (BaseModel.DeleteCommand.CanExecute(null))
        {
            BaseModel.DeleteCommand.Execute(null);
        }
    }

    public void PrintCommand()
    {
        if (BaseModel.PrintCommand.CanExecute(null))
        {
            BaseModel.PrintCommand.Execute(null);
        }
    }

    public void UpdateProjectCommand(Project project)
    {
        if (BaseModel.UpdateProjectCommand.CanExecute(project))
        {
            BaseModel.UpdateProjectCommand.Execute(project);
        }
    }

    /// <summary>
    /// The flag is both checked and passed to the command; the localizations refresh only when the
    /// command ran.
    /// </summary>
    public void SelectAllCommand(bool selectAll)
    {
        if (BaseModel.SelectAllCommand.CanExecute(selectAll))
        {
            BaseModel.SelectAllCommand.Execute(selectAll);
            Localizations.UpdateLocalizations();
        }
    }

    /// <summary>
    /// Unhooks the handler before the base disposes, matching the subscription made in the
    /// constructor.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        BaseModel.ProcessingJobListChangedFinished -= OnProcessingJobListChangedFinished;
        base.Dispose(disposing);
    }

    [ExportExtended("NeedAccountSelection")]
    public bool NeedAccountSelection => BaseModel.NeedAccountSelection;
    
    [ExportExtended("NeedProjectSelection")]
    public bool NeedProjectSelection => BaseModel.NeedProjectSelection;
    [ExportExtended("InteractionNeeded")]
    public bool InteractionNeeded => BaseModel.InteractionNeeded;
    public ObservableCollection<IListItemView, JobModel> JobList { get; }
    public Shared.RestApi.Models.Jobs.JobScriptInteractionCollection JobScriptCollection => BaseModel.JobScriptCollection;

    [ExportExtended("DeleteButtonEnabled")]
    public bool DeleteButtonEnabled => BaseModel.DeleteButtonEnabled;
    [ExportExtended("PrintButtonEnabled")]
    public bool PrintButtonEnabled => BaseModel.PrintButtonEnabled;
    [ExportExtended("User")]
    public UserViewModel User => new (BaseModel.User);

    #region ExportExtended

    [ExportExtended("CodeSearchProperty")]
    public bool CodeSearchProperty
    {
        get => BaseModel.SearchProperty == SearchProperty.Code;
        // The assigned value is not read: setting this flag, even to false, selects Code, so
        // together with the two flags below it acts as one radio group over SearchProperty.
        set => SetSearchProperty(SearchProperty.Code);
    }
    [ExportExtended("NameSearchProperty")]
    public bool NameSearchProperty
    {
        get => BaseModel.SearchProperty == SearchProperty.Name;
        set => SetSearchProperty(SearchProperty.Name);
    }
    [ExportExtended("CodeOrNameSearchProperty")]
    public bool CodeOrNameSearchProperty
    {
        get => BaseModel.SearchProperty == SearchProperty.CodeOrName;
        set => SetSearchProperty(SearchProperty.CodeOrName);
    }

    [ExportExtended("ContainsSearchMode")]
    public bool ContainsSearchMode
    {
        get => BaseModel.SearchMode == SearchMode.Contains;
        // As with the search property flags, the value is ignored and any set selects Contains.
        set => SetSearchMode(SearchMode.Contains);
    }
    [ExportExtended("StartsWithSearchMode")]
    public bool StartsWithSearchMode
    {
        get => BaseModel.SearchMode == SearchMode.StartsWith;
        set => SetSearchMode(SearchMode.StartsWith);
    }
    
    #endregion ExportExtended

    private void SetSearchMode(SearchMode searchMode)
    {
        // Both flags are announced because a switch flips both, e.g. Contains to StartsWith turns
        // ContainsSearchMode from true to false and StartsWithSearchMode from false to true.
        WillChangeValue(nameof(StartsWithSearchMode), nameof(ContainsSearchMode));
        BaseModel.SearchMode = searchMode;
        DidChangeValue(nameof(StartsWithSearchMode), nameof(ContainsSearchMode));
    }
    
    private void SetSearchProperty(SearchProperty searchProperty)
    {
        // All three flags are announced around the change, since at most one of them reads true
        // before and one after.
        WillChangeValue(nameof(CodeSearchProperty), nameof(NameSearchProperty), nameof(CodeOrNameSearchProperty));
        BaseModel.SearchProperty = searchProperty;
        DidChangeValue(nameof(CodeSearchProperty), nameof(NameSearchProperty), nameof(CodeOrNameSearchProperty));
    }

    /// <summary>
    /// A source that is not a JobViewModel reaches JobModel as null through the as cast.
    /// </summary>
    private JobModel CreateJob(IListItemView source) => new (
        source as JobViewModel,
        _localizationsJobDetailsModel
    );
}
