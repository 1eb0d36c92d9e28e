/*
 * Looks up localized strings in the library's resources and replaces the %brand% placeholder with
 * the configured brand name.
 */
using System.Globalization;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Providers;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Library.Providers;

public class TranslationProvider : ITranslationProvider
{
    private readonly AppOptions _appOptions;

    private static CultureInfo _originalCultureInfo;
    /// <summary>
    /// Captures CurrentUICulture once, at the first lookup in the process, and every instance
    /// reuses it; later culture changes are not picked up.
    /// </summary>
    private static CultureInfo originalCultureInfo => _originalCultureInfo ??= CultureInfo.CurrentUICulture;

    public TranslationProvider(IOptions<AppOptions> appOptions)
    {
        _appOptions = appOptions.Value;
    }

    public string GetTranslation(string key)
    {
        // A key with no resource yields null, because of the ?. operator.
        return Agent.Library.Properties.Resources.ResourceManager.GetString(key, originalCultureInfo)?.Replace("%brand%", _appOptions.Brand);
    }
}
