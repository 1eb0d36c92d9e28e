/*
 * Looks up a string first in the Mac app's own localization, replacing %brand% with the configured
 * brand. When that lookup returns the key unchanged, it falls back to the library translation
 * provider, and a null or empty fallback result is logged.
 */
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Mac.Control;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Providers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

// ReSharper disable once CheckNamespace
namespace DesktopClient.Agent.Mac.Providers;

public class TranslationProvider : ITranslationProvider
{
    private readonly AppOptions _appOptions;
    private readonly ILogger<TranslationProvider> _logger;
    private readonly Agent.Library.Providers.TranslationProvider _libraryTranslationProvider;

    public TranslationProvider(
        ILogger<TranslationProvider> logger,
        IOptions<AppOptions> appOptions,
        Agent.Library.Providers.TranslationProvider libraryTranslationProvider)
    {
        _appOptions = appOptions.Value;
        _logger = logger;
        _libraryTranslationProvider = libraryTranslationProvider;
    }

    public string GetTranslation(string key)
    {
        var translation = Control.Extensions.Translate(key)?.Replace("%brand%", _appOptions.Brand);
        // A result equal to the key counts as not found. A null result is not equal to the key, so
        // it is returned as it is without the fallback.
        if (!string.Equals(key, translation))
        {
            return translation;
        }

        translation = _libraryTranslationProvider.GetTranslation(key);
        // A null or empty fallback is logged but still returned to the caller.
        if (string.IsNullOrEmpty(translation))
        {
            _logger.LogError("Translation key not found | Key={TranslationKey}", key);
        }

        return translation;
    }
}
