/*
 * Gets an OAuth2 token through the auth API after writing the client id and secret from the
 * client-info provider into the request. If the server answers with an invalid-scope or
 * unauthorized-client error, the stored client info for the API's server address is cleared and
 * read again, and the token request is sent once more. An invalid-grant error is rethrown as
 * InvalidRefreshTokenException. The caller's request object is changed in place.
 */
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Shared.RestApi.Exceptions;
using DesktopClient.Shared.RestApi.Models.Authentication;
using Microsoft.Extensions.Logging;
using DesktopClient.Shared.Security;
using DesktopClient.Shared.Security.OAuth2;

namespace DesktopClient.Shared.RestApi
{
	public class OAuth2TokenClient<AuthApi> where AuthApi : IAuthApi
	{
		private readonly ILogger<OAuth2TokenClient<AuthApi>> _logger;
		private readonly IClientInfoProvider<AuthApi> _clientInfoProvider;
		private readonly AuthApi _authApi;

		public OAuth2TokenClient(ILogger<OAuth2TokenClient<AuthApi>> logger, IClientInfoProvider<AuthApi> clientInfoProvider, AuthApi authApi)
		{
			_logger = logger;
			_clientInfoProvider = clientInfoProvider;
			_authApi = authApi;
		}

		public async Task<OAuth2Token> GetTokenAsync(string serverUrl, OAuth2Request request, CancellationToken ct = default)
		{
			var clientInfo = await _clientInfoProvider.GetClientInfoAsync(serverUrl, ct);
			request.ClientId = clientInfo.ClientId;
			request.ClientSecret = clientInfo.ClientSecret;

			// This reads the client info for the API's server address into the request. It runs
			// again after clearing, so the retry carries whatever the provider returns then.
			async Task updateClientSecretClientId()
			{
				var newClientInfo = await _clientInfoProvider.GetClientInfoAsync(_authApi.ServerAddress, ct);
				request.ClientSecret = newClientInfo.ClientSecret;
				request.ClientId = newClientInfo.ClientId;
			}

			OAuth2Token oauthToken;
			try
			{
				await updateClientSecretClientId();
				oauthToken = await _authApi.GetToken(request, ct);
			}
			catch (HttpRequestExtendedException ex) when (ex is InvalidScopeException || ex is UnauthorizedClientException)
			{
				_logger.LogWarning("Getting OAuth2 token failed. Going to get new clients info and try to get the token again. | Error={Message}", ex.Message);

				await _clientInfoProvider.ClearClientInfoAsync(_authApi.ServerAddress, ct);
				await updateClientSecretClientId();
				// There is only one retry: any exception here, including a second rejection,
				// leaves the method unchanged.
				oauthToken = await _authApi.GetToken(request, ct);
			}
			catch (InvalidGrantException ex)
			{
				_logger.LogWarning("Getting OAuth2 token failed. | Error={Message}", ex.Message);
				throw new InvalidRefreshTokenException(ex);
			}

			return oauthToken;
		}
	}
}
