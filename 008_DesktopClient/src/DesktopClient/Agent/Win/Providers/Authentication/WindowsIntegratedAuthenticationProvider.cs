/*
 * Signs the user in through Windows integrated authentication on a domain-joined machine.
 * IsAvailableAsync requires the Windows-integrated login flag, a non-empty Active Directory
 * domain, and an OAuth-enabled WindowsIntegratedAuthenticator in the shared
 * AuthenticatorsProviders list. TryToAuthenticateSilently sends a GET to the IWA URL with the
 * named "iwa" HTTP client. It reads an authorization code from the Location header of the response
 * and passes it to IAuthenticationProvider for the code exchange. Every failure path returns null.
 */
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Agent.Library.Providers.AuthUrl;
using DesktopClient.Interop.Windows.Net32;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi.Models.Authenticators;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Win.Providers.Authentication;

internal class WindowsIntegratedAuthenticationProvider : ISilentAuthenticationProvider
{
	private readonly ILogger _logger;
	private readonly IAuthenticationProvider _authenticationProvider;
	private readonly AuthUrlProvider _authUrlProvider;
	private readonly IHttpClientFactory _httpClientFactory;
	private readonly IOptionsMonitor<AuthenticationOptions> _authenticationOptions;
	private readonly AuthenticatorsProviders _authenticatorsProviders;

	public uint Priority => 2;

	public WindowsIntegratedAuthenticationProvider(ILogger<WindowsIntegratedAuthenticationProvider> logger, IAuthenticationProvider authenticationProvider,
		AuthUrlProvider authUrlProvider, IHttpClientFactory httpClientFactory, IOptionsMonitor<AuthenticationOptions> authenticationOptions, AuthenticatorsProviders authenticatorsProviders)
	{
		_logger = logger;
		_authenticationProvider = authenticationProvider;
		_authUrlProvider = authUrlProvider;
		_httpClientFactory = httpClientFactory;
		_authenticationOptions = authenticationOptions;
		_authenticatorsProviders = authenticatorsProviders;
	}

	public async Task<bool> IsAvailableAsync()
	{
		if ((_authenticationOptions.CurrentValue.LoginMethods & LoginMethods.WindowsIntegratedAuthentication) == 0)
		{
			return false;
		}

		// A machine with no AD join record or an empty domain name is treated as not
		// domain-joined.
		var domain = Net32Api.GetADJoinInformation()?.Domain;
		if (string.IsNullOrEmpty(domain))
		{
			return false;
		}

		// Only the first IWA entry is considered. For servers below 10.2.13, it comes from the
		// fixed default collection.
		var iwa = (await _authenticatorsProviders.Authenticators).Authenticators.OfType<WindowsIntegratedAuthenticator>().FirstOrDefault();

		return iwa != null && iwa.OAuthEnabled;

	}

	public async Task<AuthenticationResult?> TryToAuthenticateSilently(CancellationToken ct)
	{
		try
		{
			_logger.LogDebug("Authenticating via Windows Integrated Authentication...");
			var url = _authUrlProvider.GetIwaUrl();

			using var client = _httpClientFactory.CreateClient("iwa");

			using var response = await client.GetAsync(url, ct);
			// A 401 counts as failure even if it carries a Location header. Any other status is
			// useful only when it redirects somewhere.
			if (response.StatusCode != System.Net.HttpStatusCode.Unauthorized && response.Headers.Location != null)
			{
				// The redirect target must parse as an IWA URL and report success before its code
				// and redirect URI are used.
				if (_authUrlProvider.TryParseIwaUrl(response.Headers.Location.ToString(), out var result) && result.IsSuccess())
				{
					var authResult = await _authenticationProvider.WithAuthorizationCodeAsync(new AuthorizationCodeParams(result.Code, result.RedirectUri, LoginMethods.WindowsIntegratedAuthentication), ct);

					_logger.LogDebug("Authentication via Windows Integrated Authentication succeeded. | User={Username}", authResult.User.Username);
					// The result is rebuilt from the exchange's user, token and server host, with
					// the login method set explicitly.
					return new AuthenticationResult(authResult.User, authResult.UserToken, LoginMethods.WindowsIntegratedAuthentication, authResult.ServerHost);
				}
			}

			// This is reached on a 401, a missing Location header, an unparsable redirect or an
			// unsuccessful parse result.
			_logger.LogDebug("Authentication via Windows Integrated Authentication failed.");
		}
		catch (System.Exception ex)
		{
			// Network errors, cancellation and exchange failures all end up here and return null.
			_logger.LogError(ex, "Authentication via Windows Integrated Authentication failed.");
		}
		return null;
	}
}
