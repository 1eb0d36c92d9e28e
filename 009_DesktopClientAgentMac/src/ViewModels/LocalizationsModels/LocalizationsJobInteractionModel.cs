/*
 * Supplies translated texts for the job interaction view, exported for binding under each
 * property's name and looked up on every read. SelectedJobs is the one value built from live data:
 * it formats a translated pattern with the job list's selected and total counts. Nothing here
 * watches the job list, so UpdateLocalizations must be called to make bound views read that count
 * again.
 */
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Shared.Providers;
using Foundation;

namespace DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;

public class LocalizationsJobInteractionModel : NSObject, ILocalizationViewModel
{
    private readonly JobInteractionViewModel _model;
    private readonly ITranslationProvider _translationProvider;

    /// <summary>
    /// The pattern receives the selected count as argument 0 and the total as argument 1; with 5
    /// jobs of which 2 are selected, a pattern of {0}/{1} gives 2/5.
    /// </summary>
    [ExportExtended("SelectedJobs")]
    public string SelectedJobs => string.Format(_translationProvider.GetTranslation("SelectedItemsCounts.Text"), _model.JobList.Count(job => job.Selected), _model.JobList.Count);

    [ExportExtended("ProjectLabel")]
    public string ProjectLabel => _translationProvider.GetTranslation("JobsInteraction.Project.Text");

    [ExportExtended("AccountLabel")]
    public string AccountLabel => _translationProvider.GetTranslation("JobsInteraction.Account.Text");

    [ExportExtended("SelectJobsLabel")]
    public string SelectJobsLabel => _translationProvider.GetTranslation("JobsInteraction.SelectJobs");

    [ExportExtended("SearchPropertyCode")]
    public string SearchPropertyCode => _translationProvider.GetTranslation("SearchProperty.Code");

    [ExportExtended("SearchPropertyName")]
    public string SearchPropertyName => _translationProvider.GetTranslation("SearchProperty.Name");

    [ExportExtended("SearchPropertyCodeOrName")]
    public string SearchPropertyCodeOrName => _translationProvider.GetTranslation("SearchProperty.CodeOrName");

    [ExportExtended("SearchModeContains")]
    public string SearchModeContains => _translationProvider.GetTranslation("SearchMode.Contains");

    [ExportExtended("SearchModeStartsWith")]
    public string SearchModeStartsWith => _translationProvider.GetTranslation("SearchMode.StartsWith");

    [ExportExtended("PrintButton")]
    public string PrintButton => _translationProvider.GetTranslation("Button.Print.Text");

    [ExportExtended("DeleteButton")]
    public string DeleteButton => _translationProvider.GetTranslation("Button.Delete.Text");

    [ExportExtended("SelectAll")]
    public string SelectAll => _translationProvider.GetTranslation("ListView.SelectAll");

    public LocalizationsJobInteractionModel(JobInteractionViewModel model, ITranslationProvider translationProvider)
    {
        _model = model;
        _translationProvider = translationProvider;
    }

    public void UpdateLocalizations()
    {
        // Sending the will and did notices with no change in between makes key-value observers
        // read SelectedJobs again, while the other properties get no notice.
        WillChangeValue("SelectedJobs");
        DidChangeValue("SelectedJobs");
    }
}
