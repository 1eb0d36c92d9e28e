/*
 * Declares OAuth2 token handling keyed by server host and token type: getting a token, forcing a
 * refresh, storing a user token with a persist flag, and invalidating by type alone without naming
 * a server. The generic variant separates tokens per IAuthApi type.
 */
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models.Authentication;

namespace DesktopClient.Shared.Security.OAuth2;

public interface ITokenManager
{
    Task<OAuth2Token> ForceRefreshTokenAsync(string serverHost, TokenType tokenType, CancellationToken ct = default);
    Task<OAuth2Token> GetTokenAsync(string serverHost, TokenType tokenType, CancellationToken ct = default);
    Task InvalidateTokensAsync(TokenType tokenType, CancellationToken ct = default);
    Task StoreUserTokenAsync(string serverHost, OAuth2Token token, bool persist, CancellationToken ct = default);
    /// <summary>
    /// The handler is an async callback that yields a reauthentication result, and
    /// ClearReauthenticationHandlerAsync removes it.
    /// </summary>
    Task SetReauthenticationHandlerAsync(Func<Task<ReauthenticationResult>> handler, CancellationToken ct = default);
    Task ClearReauthenticationHandlerAsync(CancellationToken ct = default);
}

/// <summary>
/// Token manager of one server API, so each API keeps its own tokens.
/// </summary>
public interface ITokenManager<T> : ITokenManager where T : IAuthApi
{
}
