/*
 * Supplies translated texts for the capture drivers window, each exported for binding under the
 * property's own name. Every property looks its text up again through the translation provider on
 * each read, so nothing is cached and a read after a language change gets the provider's current
 * text.
 */
using DesktopClient.Shared.Providers;
using Foundation;

namespace DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;

public class LocalizationsCaptureDriversModel : NSObject, ILocalizationViewModel
{
    private readonly ITranslationProvider _translationProvider;

    [ExportExtended("DriverSetTitle")]
    public string DriverSetTitle => _translationProvider.GetTranslation("CaptureDriversWindow.DriverSetTitle");

    [ExportExtended("DriverSetName")]
    public string DriverSetName => _translationProvider.GetTranslation("CaptureDriversWindow.DriverSetName");

    [ExportExtended("DriverSetLegend")]
    public string DriverSetLegend => _translationProvider.GetTranslation("CaptureDriversWindow.DriverSetLegend");

    /// <summary>
    /// The key ends in Description, not DriverSetDescription.
    /// </summary>
    [ExportExtended("DriverSetDescription")]
    public string DriverSetDescription => _translationProvider.GetTranslation("CaptureDriversWindow.Description");

    [ExportExtended("SelectPrinters")]
    public string SelectPrinters => _translationProvider.GetTranslation("CaptureDriversWindow.SelectPrinters");

    /// <summary>
    /// Uses the shared upload button key rather than one under the window's prefix.
    /// </summary>
    [ExportExtended("UploadButtonText")]
    public string UploadButtonText => _translationProvider.GetTranslation("Button.Upload.Text");

    public LocalizationsCaptureDriversModel(ITranslationProvider translationProvider)
    {
        _translationProvider = translationProvider;
    }
}
