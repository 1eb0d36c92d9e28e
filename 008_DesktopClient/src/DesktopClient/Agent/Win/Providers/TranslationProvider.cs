/*
 * Adapts the library translation provider to the shared interface. It logs each missing key and
 * returns an empty string for it.
 */
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Shared.Providers;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Win.Providers;

internal class TranslationProvider : ITranslationProvider
{
    private readonly ILogger _logger;
    private readonly Library.Providers.TranslationProvider _libraryTranslationProvider;

    public TranslationProvider(ILogger<TranslationProvider> logger, Library.Providers.TranslationProvider libraryTranslationProvider)
    {
        _logger = logger;
        _libraryTranslationProvider = libraryTranslationProvider;
    }

    public string GetTranslation(string key)
    {
        var translation = _libraryTranslationProvider.GetTranslation(key);

        // Both null and empty translations count as missing.
        if (!string.IsNullOrEmpty(translation))
        {
            return translation;
        }
        _logger.LogError("Translation key not found | Key={TranslationKey}", key);
        // An empty string instead of null leaves controls with blank text when a key is unknown.
        return string.Empty;
    }
}
