/*
 * Signs the user in without a prompt by reusing the Windows account of an Entra ID–joined machine.
 * IsAvailableAsync passes only if three things hold: the login-method options include Windows
 * integrated authentication, the machine's join state is not NotJoined, and the shared
 * AuthenticatorsProviders list has an OAuth-enabled Entra ID authenticator for the machine's
 * tenant. TryToAuthenticateSilently repeats that tenant lookup and asks MSAL for a token silently
 * for the operating-system account. It then exchanges the ID token for a print-server token and
 * loads the user with it. Any failure is logged and becomes a null result.
 */
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Interop.Windows.Net32;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models.Authenticators;
using DesktopClient.Shared.RestApi.Models.Authentication.GrantType;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Identity.Client;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AuthenticationResult = DesktopClient.Agent.Library.Providers.Authentication.AuthenticationResult;

namespace DesktopClient.Agent.Win.Providers.Authentication.EntraId;

internal class EntraIdProvider : ISilentAuthenticationProvider
{
	/// <summary>
	/// These are the standard OpenID Connect scopes. The openid scope is what makes the result
	/// carry the ID token that is passed to the server below.
	/// </summary>
	private readonly string[] _scopes = ["openid", "email", "profile"];
	private readonly ILogger _logger;
	private readonly OAuth2TokenClient<RestClientApiV3PrintServer> _oauth2Client;
	private readonly UserOAuthScopesProvider _userOAuthScopesProvider;
	private readonly RestClientApiV3PrintServer _restClientApiV3PrintServer;
	private readonly IOptionsMonitor<AuthenticationOptions> _authenticationOptions;
	private readonly AuthenticatorsProviders _authenticatorsProvider;
	private readonly PublicClientBuilder _publicClientBuilder;

	public uint Priority => 1;

	public EntraIdProvider(ILogger<EntraIdProvider> logger, IOptionsMonitor<AuthenticationOptions> authenticationOptions, OAuth2TokenClient<RestClientApiV3PrintServer> oauth2Client,
		UserOAuthScopesProvider userOAuthScopesProvider, RestClientApiV3PrintServer restClientApiV3PrintServer, AuthenticatorsProviders authenticatorsProvider, PublicClientBuilder publicClientBuilder)
	{
		_logger = logger;
		_oauth2Client = oauth2Client;
		_userOAuthScopesProvider = userOAuthScopesProvider;
		_restClientApiV3PrintServer = restClientApiV3PrintServer;
		_authenticationOptions = authenticationOptions;
		_authenticatorsProvider = authenticatorsProvider;
		_publicClientBuilder = publicClientBuilder;
	}

	public async Task<bool> IsAvailableAsync()
	{
		// This is a bit test on the LoginMethods flags. The IWA provider checks the same flag, so
		// turning it off disables both.
		if ((_authenticationOptions.CurrentValue.LoginMethods & LoginMethods.WindowsIntegratedAuthentication) == 0)
		{
			return false;
		}

		var machineEntraIdInformation = Net32Api.GetAzureJoinInformation();
		// The property pattern also matches null, so a missing join record and the NotJoined state
		// both return false here.
		if (machineEntraIdInformation is not { JoinState: not AzureJoinState.NotJoined })
		{
			return false;
		}

		var azureAuthenticatorForTenant = await GetAuthenticatorsForMachineTenantAsync(machineEntraIdInformation);

		if (azureAuthenticatorForTenant == null)
		{
			_logger.LogDebug("Entra ID connection not found for current tenant. Skipping seamless entra id authentication. | TenantId={TenantId}", machineEntraIdInformation.TenantId);
			return false;
		}

		return true;
	}

	private async Task<EntraIdAuthenticator?> GetAuthenticatorsForMachineTenantAsync(AzureJoinInformation azureJoinInformation)
	{
		// Awaiting the lazy list may trigger the REST fetch. Entries with OAuth disabled are
		// skipped even when the tenant matches, and only the first match is returned.
		return (await _authenticatorsProvider.Authenticators).Authenticators
			.OfType<EntraIdAuthenticator>().FirstOrDefault((auth) => auth.OAuthEnabled && auth.Connection.TenantId.Equals(azureJoinInformation.TenantId));
	}

	public async Task<AuthenticationResult?> TryToAuthenticateSilently(CancellationToken ct)
	{
		_logger.LogDebug("Authenticating silently via Entra ID...");

		try
		{
			var machineEntraIdInformation = Net32Api.GetAzureJoinInformation();
			// The join info and authenticator are looked up again here and are not carried over
			// from IsAvailableAsync. If the list was reset in between, this await fetches it anew.
			var entraIdAuth = await GetAuthenticatorsForMachineTenantAsync(machineEntraIdInformation);

			var application = _publicClientBuilder.Create(entraIdAuth.Connection.TenantId,
				entraIdAuth.Connection.ClientId);

			// OperatingSystemAccount targets the account signed into Windows, not an account from
			// the MSAL token cache.
			var account = PublicClientApplication.OperatingSystemAccount;

			var authResult = await application.AcquireTokenSilent(_scopes, account)
				.ExecuteAsync(ct);

			_logger.LogDebug("Entra ID token acquired successfullly");

			var serverUrl = _restClientApiV3PrintServer.ServerAddress;
			// The grant sends the Entra ID token, the scopes requested for the user session and
			// the matched authenticator's name.
			var grantType = new IdTokenGrantType(authResult.IdToken, _userOAuthScopesProvider.GetScopes(), entraIdAuth.Name);
			var token = await _oauth2Client.GetTokenAsync(serverUrl, grantType, ct);
			var user = await _restClientApiV3PrintServer.GetUser(token, ct);

			_logger.LogDebug("Authentication via Entra Id succeeded. | User={Username}", user.Username);
			return new AuthenticationResult(user, token, LoginMethods.WindowsIntegratedAuthentication, serverUrl);
		}
		catch (MsalUiRequiredException ex)
		{
			// MSAL throws this when a token cannot be obtained without user interaction. It is
			// logged at debug level because it is an expected outcome, while other errors are
			// logged at error level.
			_logger.LogDebug("Entra ID silent login failed. User interaction required. | Error={Message} | Code={Code} | Classification={Classification}", ex.Message, ex.ErrorCode, ex.Classification.ToString());
		}
		catch (System.Exception ex)
		{
			_logger.LogError(ex, "Entra ID silent login failed.");
		}
		// Both catch branches end here, so callers get null instead of an exception.
		return null;
	}
}
