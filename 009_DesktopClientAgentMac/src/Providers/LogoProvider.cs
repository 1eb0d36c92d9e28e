/*
 * Serves the Mac brand logo from the app bundle's Themes folder, choosing it by the current light
 * or dark appearance. It raises the logo-changed event whenever the theme provider reports a theme
 * change, so listeners reload a logo path that now points to the other theme.
 */
using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Shared.RestApi;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Mac.Providers;

internal class LogoProvider : Library.Providers.LogoProvider
{
    private readonly Library.Providers.ThemeProvider _themeProvider;

    public LogoProvider(ILogger<LogoProvider> logger, IOptions<LogoProviderOptions> options, ServerConfigService configurationService, RestClientApiV3PrintServer restApiClient, LogoScopedStorage storage, Library.Providers.ThemeProvider themeProvider) : base(logger, options, storage, configurationService, restApiClient)
    {
        _themeProvider = themeProvider;
        _themeProvider.ThemeChanged += OnThemeChanged;
    }

    private void OnThemeChanged(object sender, ThemeChangedEventArgs e) => RaiseLogoChanged();

    /// <summary>
    /// Example result: the bundle's ResourcePath followed by Themes/Dark/AppLogo.png when IsDark is
    /// true, or Themes/Light/AppLogo.png otherwise.
    /// </summary>
    public override string GetBrandLogo() 
        => Path.Combine(
            Foundation.NSBundle.MainBundle.ResourcePath, 
            "Themes", 
            _themeProvider.IsDark ? "Dark" : "Light", 
            "AppLogo.png");
}
