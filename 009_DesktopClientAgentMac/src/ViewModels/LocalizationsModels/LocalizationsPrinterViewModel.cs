/*
 * Supplies translated tooltips and tag texts for printer entries, such as the colour, monochrome,
 * pull print and large printer markers. Each is exported for binding under the property's name and
 * read from the translation provider on every access, from keys under the Fallback prefix.
 */
using DesktopClient.Shared.Providers;
using Foundation;

namespace DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;

public class LocalizationsPrinterViewModel : NSObject, ILocalizationViewModel
{
    private readonly ITranslationProvider _translationProvider;

    [ExportExtended("ColorPrinterToolTip")]
    public string ColorPrinterToolTip => _translationProvider.GetTranslation("Fallback.ColorPrinter.ToolTip");

    [ExportExtended("MonoPrinterToolTip")]
    public string MonoPrinterToolTip => _translationProvider.GetTranslation("Fallback.MonochromePrinter.ToolTip");

    [ExportExtended("PullPrintToolTip")]
    public string PullPrintToolTip => _translationProvider.GetTranslation("Fallback.PullPrintTag.ToolTip");

    [ExportExtended("PullPrintTagText")]
    public string PullPrintTagText => _translationProvider.GetTranslation("Fallback.PullPrintTag.Text");

    [ExportExtended("LargePrinterToolTip")]
    public string LargePrinterToolTip => _translationProvider.GetTranslation("Fallback.LargePrinter.ToolTip");

    /// <summary>
    /// This key ends in .Text, while the matching tooltip key ends in .ToolTip.
    /// </summary>
    [ExportExtended("LargePrinterTagText")]
    public string LargePrinterTagText => _translationProvider.GetTranslation("Fallback.LargePrinter.Text");

    public LocalizationsPrinterViewModel(ITranslationProvider translationProvider)
    {
        _translationProvider = translationProvider;
    }
}
