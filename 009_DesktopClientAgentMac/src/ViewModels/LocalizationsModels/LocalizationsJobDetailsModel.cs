/*
 * Supplies translated captions and tooltips for job details, such as the page and copy labels, the
 * duplex or simplex wording, and the colour or monochrome tooltips. Each is exported for binding
 * under the property's name and fetched from the translation provider on every read, with all keys
 * under the JobDetails prefix.
 */
using DesktopClient.Shared.Providers;
using Foundation;

namespace DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;

public class LocalizationsJobDetailsModel : NSObject, ILocalizationViewModel
{
    private readonly ITranslationProvider _translationProvider;

    [ExportExtended("Pages")]
    public string Pages => _translationProvider.GetTranslation("JobDetails.Pages");

    [ExportExtended("Copies")]
    public string Copies => _translationProvider.GetTranslation("JobDetails.Copies");

    [ExportExtended("Duplex")]
    public string Duplex => _translationProvider.GetTranslation("JobDetails.Duplex");

    [ExportExtended("Simplex")]
    public string Simplex => _translationProvider.GetTranslation("JobDetails.Simplex");

    [ExportExtended("ColorToolTip")]
    public string ColorToolTip => _translationProvider.GetTranslation("JobDetails.Color.ToolTip");

    [ExportExtended("MonochromeToolTip")]
    public string MonochromeToolTip => _translationProvider.GetTranslation("JobDetails.Monochrome.ToolTip");

    public LocalizationsJobDetailsModel(ITranslationProvider translationProvider)
    {
        _translationProvider = translationProvider;
    }
}
