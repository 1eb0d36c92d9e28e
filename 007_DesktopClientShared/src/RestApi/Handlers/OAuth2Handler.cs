using System.Net;
using System.Net.Http.Headers;

using DesktopClient.Shared.Security.OAuth2;

namespace DesktopClient.Shared.RestApi.Handlers;

/// <summary>
/// Adds a bearer token of the configured type to every request that passes through this handler.
/// </summary>
public class OAuth2Handler : DelegatingHandler
{
	private readonly ITokenManager _tokenManager;
	private readonly TokenType     _tokenType;

	public OAuth2Handler(ITokenManager tokenManager,
	                     TokenType     tokenType)
	{
		_tokenManager = tokenManager;
		_tokenType    = tokenType;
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
		var token = await _tokenManager.GetTokenAsync(_tokenType, cancellationToken)
		                               .ConfigureAwait(false);

		// A null token throws before any request is sent.
		if (token == null)
			throw new ArgumentException(nameof(token));

		request.Headers.Authorization = new AuthenticationHeaderValue(scheme: "Bearer",
		                                                              token.AccessToken);

		var response = await base.SendAsync(request,
		                                    cancellationToken)
		                         .ConfigureAwait(false);

		// Only the first 401 triggers a forced token refresh and one resend of the same request.
		if (response.StatusCode == HttpStatusCode.Unauthorized && !secondTry)
		{
			await _tokenManager.ForceRefreshTokenAsync(_tokenType, cancellationToken)
			                   .ConfigureAwait(false);

			// The retry reuses the request object and overwrites its Authorization header with the
			// refreshed token.
			return await OAuth2Request(request, cancellationToken, true)
			      .ConfigureAwait(false);
		}

		// A failed second attempt throws HttpRequestException instead of returning the error
		// response.
		if (secondTry)
			response.EnsureSuccessStatusCode();

		return response;
	}
}
