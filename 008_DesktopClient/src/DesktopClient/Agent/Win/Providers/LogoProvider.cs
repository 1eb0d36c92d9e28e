/*
 * Supplies the bundled, theme-specific brand logo path. It raises the logo-changed notification
 * when the theme switches, but only when no custom logo is in use.
 */
using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Shared.RestApi;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Win.Providers;

internal class LogoProvider : Library.Providers.LogoProvider
{
    private readonly Library.Providers.ThemeProvider _themeProvider;

    public LogoProvider(ILogger<LogoProvider> logger, IOptions<LogoProviderOptions> options, LogoScopedStorage storage, ServerConfigService serverConfigService, RestClientApiV3PrintServer restApiClient, Library.Providers.ThemeProvider themeProvider)
        : base(logger, options, storage, serverConfigService, restApiClient)
    {
        _themeProvider = themeProvider;
        // The subscription is made at construction, so theme changes are tracked for the
        // provider's whole life.
        _themeProvider.ThemeChanged += OnThemeChanged;
    }

    private void OnThemeChanged(object? sender, ThemeChangedEventArgs e)
    {
        // Only updating the logo if the theme changes and the server logo is not in use.
        if (GetCustomLogo() == null)
        {
            RaiseLogoChanged();
        }
    }

    public override string GetBrandLogo()
    {
        // With a Dark theme, for example, this yields \Assets\Dark\AppIcons\<brand>\AppLogo.png,
        // where the brand comes from the app options.
        return $@"\Assets\{_themeProvider.GetTheme()}\AppIcons\{Options.AppOptions.Value.Brand}\AppLogo.png";
    }
}
