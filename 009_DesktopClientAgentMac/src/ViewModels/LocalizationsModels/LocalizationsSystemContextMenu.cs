/*
 * Holds the translated About, Hide and Quit items of the application menu, registered with the
 * native runtime under the class name. Unlike the other localization models, the texts are read
 * once in the constructor and never refreshed, and the parameterless constructor leaves all three
 * null.
 */
using DesktopClient.Shared.Providers;
using Foundation;
namespace DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;

[Register(nameof(LocalizationsSystemContextMenu))]
public class LocalizationsSystemContextMenu : NSObject, ILocalizationViewModel
{
    [ExportExtended("AboutApplication")]
    public string AboutApplication { get; }

    [ExportExtended("HideApplication")]
    public string HideApplication { get; }

    [ExportExtended("QuitApplication")]
    public string QuitApplication { get; }

    public LocalizationsSystemContextMenu()
    {
    }

    public LocalizationsSystemContextMenu(ITranslationProvider translationProvider)
    {
        AboutApplication = translationProvider.GetTranslation("MacOs.SystemContextMenu.AboutApplication");
        HideApplication = translationProvider.GetTranslation("MacOs.SystemContextMenu.HideApplication");
        QuitApplication = translationProvider.GetTranslation("MacOs.SystemContextMenu.QuitApplication");
    }
}
