/*
 * Supplies translated texts for the fallback printer window, exported for binding under each
 * property's name and looked up again on every read. Most keys sit under the Fallback prefix, with
 * tooltips ending in .ToolTip and button captions ending in .Text.
 */
using DesktopClient.Shared.Providers;
using Foundation;

namespace DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;

public class LocalizationsFallbackModel : NSObject, ILocalizationViewModel
{
    private readonly ITranslationProvider _translationProvider;

    [ExportExtended("TitleMessage")]
    public string TitleMessage => _translationProvider.GetTranslation("Fallback.TitleMessage");

    [ExportExtended("Printers")]
    public string Printers => _translationProvider.GetTranslation("Fallback.Printers");

    /// <summary>
    /// The search placeholder uses a key outside the Fallback prefix.
    /// </summary>
    [ExportExtended("SearchPlaceholderText")]
    public string SearchPlaceholderText => _translationProvider.GetTranslation("SearchPlaceholder.Text");

    [ExportExtended("PullPrintButtonToolTip")]
    public string PullPrintButtonToolTip => _translationProvider.GetTranslation("Fallback.PullPrintButton.ToolTip");

    [ExportExtended("PullPrintButtonText")]
    public string PullPrintButtonText => _translationProvider.GetTranslation("Fallback.PullPrintButton.Text");

    /// <summary>
    /// Both PrintNow properties read keys named PrintNowButton.
    /// </summary>
    [ExportExtended("PrintNowToolTip")]
    public string PrintNowToolTip => _translationProvider.GetTranslation("Fallback.PrintNowButton.ToolTip");

    [ExportExtended("PrintNowText")]
    public string PrintNowText => _translationProvider.GetTranslation("Fallback.PrintNowButton.Text");

    /// <summary>
    /// Shared delete button key, also read by the job interaction model's DeleteButton.
    /// </summary>
    [ExportExtended("DeleteButtonText")]
    public string DeleteButtonText => _translationProvider.GetTranslation("Button.Delete.Text");

    public LocalizationsFallbackModel(ITranslationProvider translationProvider)
    {
        _translationProvider = translationProvider;
    }
}
