using DesktopClient.Shared.RestApi.Models.Authentication;

namespace DesktopClient.Shared.Security.OAuth2;

/// <summary>
/// Persisted tokens per server host and token type, kept in the secure storage.
/// </summary>
public interface ITokenStorage
{
    CaseInsensitiveDictionary<Dictionary<TokenType, OAuth2Token>> Value { get; }
    void Persist(CaseInsensitiveDictionary<Dictionary<TokenType, OAuth2Token>> value);
}
