/*
 * Signs a user in by one of three routes and returns the user, the token, the login method and the
 * server host. The authorization-code and card routes both ask the OAuth2 token client for a token
 * from the REST client's server address, using the user scopes, and then fetch the user with that
 * token. The sign-in route runs an OIDC browser login through a client made by the factory, turns
 * login errors into exceptions, and builds the token from the login result. That route takes the
 * host from the token endpoint instead.
 */
using DesktopClient.Shared.RestApi;
using Microsoft.AspNetCore.Routing.Constraints;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi.Models.Authentication;
using DesktopClient.Shared.RestApi.Models.Authentication.GrantType;
using Duende.IdentityModel.OidcClient;

namespace DesktopClient.Agent.Library.Providers.Authentication
{
    internal class AuthenticationProvider : IAuthenticationProvider
    {
        private readonly ILogger _logger;
        private readonly OAuth2TokenClient<RestClientApiV3PrintServer> _oauth2Client;
        private readonly UserOAuthScopesProvider _userScopesProvider;
        private readonly RestClientApiV3PrintServer _restClientApiV3PrintServer;
        private readonly OidcClientFactory _oidcClientFactory;

        public AuthenticationProvider(
            ILogger<AuthenticationProvider> logger,
            OAuth2TokenClient<RestClientApiV3PrintServer> oauth2Client,
            RestClientApiV3PrintServer restClientApiV3PrintServer,
            UserOAuthScopesProvider userScopesProvider,
            OidcClientFactory? oidcClientFactory = null)
        {
            _logger = logger;
            _oauth2Client = oauth2Client;
            _userScopesProvider = userScopesProvider;
            _restClientApiV3PrintServer = restClientApiV3PrintServer;
            _oidcClientFactory = oidcClientFactory;
        }

        /// <summary>
        /// The reported login method is passed through from the caller's parameters instead of
        /// being fixed here.
        /// </summary>
        public async Task<AuthenticationResult> WithAuthorizationCodeAsync(AuthorizationCodeParams authorizationCodeParams, CancellationToken cancellationToken)
        {
            _logger.LogDebug("Authenticating a user with the authorization code...");

            var serverHost = _restClientApiV3PrintServer.ServerAddress;

            // The type is fully qualified so that this grant-type class is used.
            var grantType = new Shared.RestApi.Models.Authentication.GrantType.AuthorizationCode(
                authorizationCodeParams.AuthorizationCode,
                redirectUri: authorizationCodeParams.RedirectUri,
                _userScopesProvider.GetScopes());

            var token = await _oauth2Client.GetTokenAsync(serverHost, grantType, cancellationToken);

            var user = await _restClientApiV3PrintServer.GetUser(token, cancellationToken);
            
            _logger.LogDebug("User successfully authenticated with the authorization code. | User={Username}", user.Username);

            return new AuthenticationResult(user,
                token,
                authorizationCodeParams.LoginMethod,
                serverHost);
        }

        public async Task<AuthenticationResult> WithIdCardAsync(string card, CancellationToken cancellationToken)
        {
            _logger.LogDebug("Authenticating with card...");

            var serverHost = _restClientApiV3PrintServer.ServerAddress;

            var cardAuthRequest =
                new LoginInfoGrantType(new LoginInfo { Card = card }, _userScopesProvider.GetScopes());
            var tokenByCard = await _oauth2Client.GetTokenAsync(serverHost, cardAuthRequest, cancellationToken);

            var user = await _restClientApiV3PrintServer.GetUser(tokenByCard, cancellationToken);
            
            _logger.LogDebug("User successfully authenticated with the card. | User={Username}", user.Username);

            // The card route reports LoginMethods.ShortCode as its method.
            return new AuthenticationResult(user,
                tokenByCard,
                LoginMethods.ShortCode,
                serverHost);
        }

        public async Task<AuthenticationResult> WithSignInAsync(TimeSpan browserTimeout, CancellationToken cancellationToken)
        {
            var client = await _oidcClientFactory.CreateAsync();

            // The timeout is cut to whole seconds, so 90.7 seconds becomes 90.
            var loginRequest = new LoginRequest
            {
                BrowserTimeout = (int)browserTimeout.TotalSeconds
            };
            
            var loginResult = await client.LoginAsync(loginRequest, cancellationToken);
            
            // This is checked after LoginAsync returns, so a cancelled token throws even when the
            // login itself succeeded.
            cancellationToken.ThrowIfCancellationRequested();

            if (loginResult.IsError)
            {
                // Only an error equal to "timeout", ignoring case, maps to the timeout exception.
                // Every other error keeps its code and description.
                if (loginResult.Error.Equals("timeout", StringComparison.OrdinalIgnoreCase))
                {
                    throw new AuthorizationCodeTimeoutException();
                }
                
                throw new AuthorizationCodeException(loginResult.Error, loginResult.ErrorDescription);
            }

            // Created uses local time, and the token's expiry is ExpiresIn seconds counted from
            // that moment.
            var userToken = new OAuth2Token
            {
                AccessToken = loginResult.AccessToken,
                Created = DateTime.Now,
                ExpiresIn = loginResult.TokenResponse.ExpiresIn,
                RefreshToken = loginResult.RefreshToken,
                Scope = loginResult.TokenResponse.Scope,
                Type = loginResult.TokenResponse.TokenType,
            };
    
            var user = await _restClientApiV3PrintServer.GetUser(userToken, cancellationToken);

            // Only the host part of the token endpoint is kept, without the scheme, port or path.
            var serverHost = new Uri(client.Options.ProviderInformation.TokenEndpoint).Host;

            return new AuthenticationResult(user,
                userToken,
                LoginMethods.AuthCode,
                serverHost);
        }
    }

    public record AuthenticationResult(User User, OAuth2Token UserToken, LoginMethods AuthenticationMethod, string ServerHost);

    /// <summary>
    /// The message joins error and description as "error: description", which gives "error: " when
    /// the description is null.
    /// </summary>
    public class AuthorizationCodeException : Exception
    {
        public string Error { get; }
        public string? ErrorDescription { get; }

        public AuthorizationCodeException(string error, string? errorDescription)
            : base($"{error}: {errorDescription}")
        {
            Error = error;
            ErrorDescription = errorDescription;
        }
        
        public AuthorizationCodeException(string error, string? errorDescription, Exception innerException)
            : base($"{error}: {errorDescription}", innerException)
        {
            Error = error;
            ErrorDescription = errorDescription;
        }
    }
}
