/*
 * Attaches a bearer token to outgoing HTTP requests and retries once after a 401. SendAsync enters
 * OAuth2Request with secondTry false. That method gets the token for the request's host from the
 * token manager, and re-registers the client and forces a new token when LacksScope finds a
 * missing scope. It then sets the header and sends. A 401 on the first attempt forces a token
 * refresh and repeats the call with secondTry true, which skips the scope check and turns any
 * failure status into an exception.
 */
using System.Net;
using System.Net.Http.Headers;

using DesktopClient.Shared.RestApi.Models.Authentication;
using DesktopClient.Shared.Security.OAuth2;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Shared.RestApi.Handlers;

/// <summary>
/// Adds a bearer token of the configured type, for the request's server, to every request that
/// passes through this handler. A client token lacking a scope the endpoint needs (ScopeMap) makes
/// the client register again, so that the new token carries the scope.
/// </summary>
public class OAuth2Handler<T> : DelegatingHandler where T : IAuthApi
{
	private readonly ILogger<OAuth2Handler<T>> _logger;
	private readonly ITokenManager<T>         _tokenManager;
	private readonly IClientInfoProvider<T>   _clientInfoProvider;
	/// <summary>
	/// Picks the kind of token requested; scope checks run only for Client tokens.
	/// </summary>
	private readonly TokenType                _tokenType;

	public OAuth2Handler(ILogger<OAuth2Handler<T>> logger,
	                     ITokenManager<T>         tokenManager,
	                     IClientInfoProvider<T>   clientInfoProvider,
	                     TokenType                tokenType)
	{
		_logger             = logger;
		_tokenManager       = tokenManager;
		_clientInfoProvider = clientInfoProvider;
		_tokenType          = tokenType;
	}

	protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
	                                                             CancellationToken  cancellationToken)
	{
		return await OAuth2Request(request, cancellationToken, false)
		      .ConfigureAwait(false);
	}

	private async Task<HttpResponseMessage> OAuth2Request(HttpRequestMessage request,
	                                                       CancellationToken  cancellationToken,
	                                                       bool               secondTry = false)
	{
		// Tokens and client registration are looked up per server host.
		var serverHost = request.RequestUri!.Host;
		var token = await _tokenManager.GetTokenAsync(serverHost, _tokenType, cancellationToken)
		                               .ConfigureAwait(false);

		if (!secondTry && token != null && LacksScope(request, token))
		{
			_logger.LogInformation("Client token lacks a scope the endpoint needs, registering the client again. | Path={Path}", request.RequestUri.AbsolutePath);
			// Re-registration runs first, then the forced refresh returns the token used below.
			await _clientInfoProvider.RefreshClientInfoAsync(serverHost, cancellationToken).ConfigureAwait(false);
			token = await _tokenManager.ForceRefreshTokenAsync(serverHost, _tokenType, cancellationToken).ConfigureAwait(false);
		}

		if (token == null)
			throw new ArgumentException(nameof(token));

		request.Headers.Authorization = new AuthenticationHeaderValue(scheme: "Bearer",
		                                                              token.AccessToken);

		var response = await base.SendAsync(request,
		                                    cancellationToken)
		                         .ConfigureAwait(false);

		if (response.StatusCode == HttpStatusCode.Unauthorized && !secondTry)
		{
			// The refreshed token is not read here; the second attempt fetches it again through
			// GetTokenAsync.
			await _tokenManager.ForceRefreshTokenAsync(serverHost, _tokenType, cancellationToken)
			                   .ConfigureAwait(false);

			return await OAuth2Request(request, cancellationToken, true)
			      .ConfigureAwait(false);
		}

		// Only the retry throws on failure: a 500 on the first attempt is returned as is, but a
		// 401 followed by a 403 raises HttpRequestException.
		if (secondTry)
			response.EnsureSuccessStatusCode();

		return response;
	}

	private bool LacksScope(HttpRequestMessage request, OAuth2Token token)
	{
		if (_tokenType != TokenType.Client || string.IsNullOrEmpty(token.Scope))
			return false;

		var required = ScopeMap.GetScopesForEndpoint(_tokenType, request.Method, request.RequestUri!.AbsolutePath);
		// Scopes are space-separated. With granted "read write" and required {read, admin}, admin
		// is missing, so the result is true. An endpoint with no mapped scopes (null) gives false.
		var granted  = token.Scope.Split(' ', StringSplitOptions.RemoveEmptyEntries);

		return required != null && required.Except(granted).Any();
	}
}
