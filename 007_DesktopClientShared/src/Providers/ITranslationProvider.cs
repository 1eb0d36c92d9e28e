namespace DesktopClient.Shared.Providers;

public interface ITranslationProvider
{
    /// <summary>
    /// Null for an unknown key.
    /// </summary>
    string GetTranslation(string key);
}
