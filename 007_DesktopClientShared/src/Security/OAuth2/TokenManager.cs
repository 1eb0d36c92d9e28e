/*
 * Keeps OAuth2 tokens in memory per token type and server host, and hands out a cached token while
 * it is valid. Otherwise it gets a new one: a client-credentials request for client tokens, or a
 * refresh-token request or a reauthentication callback for user tokens. The cache starts from
 * token storage, and every change writes back only the entries whose persistence flag is true.
 * Each public call takes the async lock of its token type, so fetches of one type run one at a
 * time across all hosts. The monitor lock keeps cache edits and the persistence snapshot from
 * overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models.Authentication;
using DesktopClient.Shared.RestApi.Models.Authentication.GrantType;
using Nito.AsyncEx;

namespace DesktopClient.Shared.Security.OAuth2
{
    /// <summary>
    /// Manage oauth2 token including cache and request new.
    /// </summary>
    /// <typeparam name="AuthApi">Authentication api type.</typeparam>
    internal class TokenManager<AuthApi> : ITokenManager<AuthApi>
        where AuthApi : IAuthApi
    {
        private readonly IClientInfoProvider<AuthApi> _clientInfoProvider;
        private readonly OAuth2TokenClient<AuthApi> _oauth2Client;
        private readonly ITokenStorage _tokenStorage;

        // Locks per token type to handle concurrency.
        private readonly Dictionary<TokenType, AsyncLock> _tokenTypeLocks;

        // Guards changes to the caches against the full enumeration done when persisting.
        private readonly object _persistLock = new object();

        // Token cache.
        private readonly Dictionary<TokenType, Dictionary<string, OAuth2Token>> _tokenCache;

        // Token persistence map (for user scoped tokens).
        private readonly Dictionary<TokenType, Dictionary<string, bool>> _persistenceMap;

        // Delegate to request end user credentials.
        private Func<Task<ReauthenticationResult>> _reauthenticationHandler;

        public TokenManager(IClientInfoProvider<AuthApi> clientInfoProvider,
            OAuth2TokenClient<AuthApi> oauth2Client,
            ITokenStorage tokenStorage
        )
        {
            _clientInfoProvider = clientInfoProvider;
            _oauth2Client = oauth2Client;
            _tokenStorage = tokenStorage;

            // Every TokenType value gets its own lock, cache and persistence map up front, so
            // indexing these dictionaries by a defined token type never misses.
            var tokenTypes = Enum.GetValues(typeof(TokenType)).Cast<TokenType>();

            _tokenTypeLocks = tokenTypes.ToDictionary(t => t, _ => new AsyncLock());
            // Host keys compare without regard to case, so hosts that differ only in letter case
            // share one entry.
            _tokenCache = tokenTypes.ToDictionary(t => t, _ => new Dictionary<string, OAuth2Token>(StringComparer.OrdinalIgnoreCase));
            _persistenceMap = tokenTypes.ToDictionary(t => t, _ => new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase));

            // A null stored value is treated as empty. Every loaded token is flagged to persist,
            // so it stays in storage on the next write.
            foreach (var serverTokens in _tokenStorage.Value ?? new CaseInsensitiveDictionary<Dictionary<TokenType, OAuth2Token>>())
            {
                var serverHost = serverTokens.Key;
                foreach (var serverToken in serverTokens.Value)
                {
                    var tokenType = serverToken.Key;
                    var token = serverToken.Value;

                    _tokenCache[tokenType][serverHost] = token;
                    _persistenceMap[tokenType][serverHost] = true;
                }
            }
        }

        /// <inheritdoc />
        public async Task<OAuth2Token> GetTokenAsync(string serverHost, TokenType tokenType, CancellationToken ct = default)
        {
            using (await _tokenTypeLocks[tokenType].LockAsync(ct))
            {
                return await GetOrRefreshTokenInternalAsync(serverHost, tokenType, false, ct);
            }
        }

        /// <inheritdoc />
        public async Task<OAuth2Token> ForceRefreshTokenAsync(string serverHost, TokenType tokenType, CancellationToken ct = default)
        {
            using (await _tokenTypeLocks[tokenType].LockAsync(ct))
            {
                return await GetOrRefreshTokenInternalAsync(serverHost, tokenType, true, ct);
            }
        }

        /// <inheritdoc />
        public async Task StoreUserTokenAsync(string serverHost, OAuth2Token token, bool persist, CancellationToken ct = default)
        {
            // Takes the User async lock first and the persist lock inside it, the same order used
            // elsewhere, so this write cannot interleave with a user token refresh.
            using (await _tokenTypeLocks[TokenType.User].LockAsync(ct))
            {
                lock (_persistLock)
                {
                    _tokenCache[TokenType.User][serverHost] = token;
                    // With persist false the token stays in memory only, and the write that
                    // follows removes any user token stored earlier for this host.
                    _persistenceMap[TokenType.User][serverHost] = persist;

                    PersistTokens();
                }
            }
        }

        /// <inheritdoc />
        public async Task InvalidateTokensAsync(TokenType tokenType, CancellationToken ct = default)
        {
            using (await _tokenTypeLocks[tokenType].LockAsync(ct))
            {
                lock (_persistLock)
                {
                    // Clears this type for every host; the rewrite then keeps only the other
                    // types' persisted tokens in storage.
                    _tokenCache[tokenType].Clear();
                    _persistenceMap[tokenType].Clear();

                    PersistTokens();
                }
            }
        }

        private async Task<OAuth2Token> GetOrRefreshTokenInternalAsync(string serverHost, TokenType tokenType, bool forceRefresh, CancellationToken ct)
        {
            // A cached token is returned only when the call is not forced and IsValid is true. A
            // missing or invalid token falls through to a fetch by type.
            if (!forceRefresh && TryExtractOAuthToken(serverHost, tokenType, out var token) && token.IsValid)
            {
                return token;
            }

            switch (tokenType)
            {
                case TokenType.Client:
                    // Client tokens are fetched again with the client credentials the provider
                    // returns for this host.
                    var clientInfo = await _clientInfoProvider.GetClientInfoAsync(serverHost, ct);
                    return await GetTokenAndPersistAsync(serverHost, tokenType, clientInfo.ToOAuth2Request(), ct);
                case TokenType.User:
                    return await RefreshUserTokenAsync(serverHost, ct).ConfigureAwait(false);
                default:
                    throw new ArgumentOutOfRangeException(nameof(tokenType), tokenType, "Unknown token type");
            }
        }

        private bool TryExtractOAuthToken(string serverUrl, TokenType tokenType, out OAuth2Token token)
        {
            return _tokenCache[tokenType].TryGetValue(serverUrl, out token);
        }

        private async Task<OAuth2Token> RefreshUserTokenAsync(string serverUrl, CancellationToken ct)
        {
            // Cases: with no cached token and no handler, UserTokenNotFoundException is thrown. A
            // missing token, or one without a refresh token, goes to the handler when one is set.
            // A token without a refresh token and no handler throws InvalidOperationException.
            // Otherwise the refresh-token grant is tried.
            if (!TryExtractOAuthToken(serverUrl, TokenType.User, out var token) && _reauthenticationHandler == null)
            {
                // No existing token and no hanlder to obtain a new one.
                throw new UserTokenNotFoundException();
            }

            if (token == null || token.RefreshToken == null)
            {
                if (_reauthenticationHandler != null)
                {
                    return await ReauthenticateAsync(serverUrl);
                }
            }

            if (token.RefreshToken == null)
            {
                throw new InvalidOperationException("User token cannot be refreshed because no refresh token is available.");
            }

            try
            {
                return await GetTokenAndPersistAsync(serverUrl, TokenType.User, RefreshTokenGrantType.CreateFromToken(token), ct);
            }
            catch (InvalidRefreshTokenException)
            {
                // Refresh token not valid. Clear cache and persisted tokens.
                lock (_persistLock)
                {
                    // The rejected refresh token is dropped from memory and storage before
                    // reauthentication, so it is not tried again even if reauthentication throws.
                    _tokenCache[TokenType.User].Remove(serverUrl);
                    _persistenceMap[TokenType.User].Remove(serverUrl);

                    PersistTokens();
                }

                if (_reauthenticationHandler != null)
                {
                    return await ReauthenticateAsync(serverUrl);
                }

                // With no handler, the original exception reaches the caller.
                throw;
            }
        }

        /// <summary>
        /// Runs while the caller still holds the User async lock, so the handler cannot be swapped
        /// during the prompt and no other user token request proceeds until it returns.
        /// </summary>
        private async Task<OAuth2Token> ReauthenticateAsync(string serverUrl)
        {
            // Use the authentication handler to ask user for new credentials.
            var result = await _reauthenticationHandler();

            // A null result surfaces as ReauthenticationCanceledException and leaves the cache
            // unchanged.
            if (result is null)
            {
                throw new ReauthenticationCanceledException();
            }

            lock (_persistLock)
            {
                _tokenCache[TokenType.User][serverUrl] = result.Token;
                // The handler's Persist flag decides whether this token reaches storage.
                _persistenceMap[TokenType.User][serverUrl] = result.Persist;

                PersistTokens();
            }

            return result.Token;
        }

        private async Task<OAuth2Token> GetTokenAndPersistAsync(string serverUrl, TokenType tokenType, OAuth2Request oauth2Request, CancellationToken ct)
        {
            // The network call runs outside the persist lock; only the cache update and the write
            // are guarded.
            var newToken = await _oauth2Client.GetTokenAsync(serverUrl, oauth2Request, ct);
            lock (_persistLock)
            {
                // Only the token is set, and the host's persistence flag is left as it was. A
                // token for a host with no flag, or with a false flag, therefore stays in memory
                // only.
                _tokenCache[tokenType][serverUrl] = newToken;

                PersistTokens();
            }

            return newToken;
        }

        private void PersistTokens()
        {
            // Hands storage a complete snapshot built from the caches, not just the entry that
            // changed.
            _tokenStorage.Persist(FilterTokensToPersist());
        }

        private CaseInsensitiveDictionary<Dictionary<TokenType, OAuth2Token>> FilterTokensToPersist()
        {
            // Regroups the tokens, since the cache is keyed by type then host and storage by host
            // then type. Example: a User token for host a flagged true and a Client token for a
            // with no flag give { a: { User: token } }.
            var toPersist = new CaseInsensitiveDictionary<Dictionary<TokenType, OAuth2Token>>();
            foreach (var tokenType in _tokenCache.Keys)
            {
                var tokensPersistence = _persistenceMap[tokenType];

                foreach (var instanceApiToken in _tokenCache[tokenType])
                {
                    var serverHost = instanceApiToken.Key;
                    // A host missing from the persistence map counts as not to persist.
                    if (tokensPersistence.TryGetValue(serverHost, out var shouldPersist) && shouldPersist)
                    {
                        if (!toPersist.TryGetValue(serverHost, out var serverTokensToPersist))
                        {
                            serverTokensToPersist = new Dictionary<TokenType, OAuth2Token>();
                            toPersist[serverHost] = serverTokensToPersist;
                        }

                        serverTokensToPersist[tokenType] = instanceApiToken.Value;
                    }
                }
            }

            return toPersist;
        }

        /// <inheritdoc />
        public async Task SetReauthenticationHandlerAsync(
            Func<Task<ReauthenticationResult>> handler,
            CancellationToken ct = default)
        {
            // Taken under the User lock, so the handler is never replaced while a user token fetch
            // or reauthentication is running.
            using (await _tokenTypeLocks[TokenType.User].LockAsync(ct))
            {
                _reauthenticationHandler = handler;
            }
        }

        /// <inheritdoc />
        public async Task ClearReauthenticationHandlerAsync(CancellationToken ct = default)
        {
            using (await _tokenTypeLocks[TokenType.User].LockAsync(ct))
            {
                _reauthenticationHandler = null;
            }
        }
    }
}
