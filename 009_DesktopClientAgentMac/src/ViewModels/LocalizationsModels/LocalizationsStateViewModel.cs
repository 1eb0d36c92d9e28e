/*
 * Supplies translated texts for the user state view: the not-logged-in message, the login and
 * logout captions, and the loading and connecting notices. Each is exported for binding under the
 * property's name and read again from the translation provider on every access, and the class is
 * visible only inside its assembly.
 */
using DesktopClient.Shared.Providers;
using Foundation;

namespace DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;

internal class LocalizationsStateViewModel : NSObject, ILocalizationViewModel
{
    private readonly ITranslationProvider _translationProvider;

    [ExportExtended("UserNotLoggedIn")]
    public string UserNotLoggedIn => _translationProvider.GetTranslation("UserStateView.UserNotLoggedIn.Text");

    [ExportExtended("Login")]
    public string Login => _translationProvider.GetTranslation("UserStateView.Login");

    [ExportExtended("Logout")]
    public string Logout => _translationProvider.GetTranslation("UserStateView.Logout");

    [ExportExtended("Loading")]
    public string Loading => _translationProvider.GetTranslation("UserStateView.Loading");

    [ExportExtended("IsConnectingToServer")]
    public string IsConnectingToServer => _translationProvider.GetTranslation("UserStateView.ConnectingToServer");

    public LocalizationsStateViewModel(ITranslationProvider translationProvider)
    {
        _translationProvider = translationProvider;
    }
}
