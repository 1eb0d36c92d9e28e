/*
 * Attempts a silent login through Windows Integrated Authentication. It sends a GET to the IWA URL
 * with the "iwa" named HTTP client. If the response's Location header parses into a successful
 * result, its code and redirect URI go to the authentication service as an authorization-code
 * login. The method returns true only after that login call completes. It returns false on macOS,
 * on a 401 response, when no usable redirect comes back, and when anything throws.
 */
using System.Runtime.InteropServices;
using DesktopClient.Agent.Library.Providers.AuthUrl;
using DesktopClient.Agent.Library.Services.Authentication;
using DesktopClient.Shared.Models;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.Providers;

public class IwaAuthenticationProvider
{
    private readonly ILogger _logger;
    private readonly AuthUrlProvider _authUrlProvider;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly AuthenticationService? _authenticationService;

    public IwaAuthenticationProvider(ILogger<IwaAuthenticationProvider> logger,
        AuthUrlProvider authUrlProvider,
        IHttpClientFactory httpClientFactory,
        AuthenticationService? authenticationService = null)
    {
        _logger = logger;
        _authUrlProvider = authUrlProvider;
        _httpClientFactory = httpClientFactory;
        _authenticationService = authenticationService;
    }

    public async Task<bool> TryToLogSilentlyAsync()
    {
        // On macOS no request is sent at all; the method reports failure straight away.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return false;
        }

        _logger.LogDebug("Logging via Windows Integrated Authentication...");
        var url = _authUrlProvider.GetIwaUrl();
        using var httpClient = _httpClientFactory.CreateClient("iwa");

        try
        {
            // The response is disposed at the end of the try block, after its header has been
            // read.
            using var result = await httpClient.GetAsync(url).ConfigureAwait(false);
            if (result.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                _logger.LogDebug("Failed to log in via Windows Integrated Authentication. Unauthorized.");
                return false;
            }
            // Success depends on the Location header alone. The header must be present, it must
            // parse through the URL provider, and the parsed result must report success; anything
            // else falls through to false.
            if (result.Headers.Location != null && _authUrlProvider.TryParseIwaUrl(result.Headers.Location.ToString(), out var parsedUrl) && parsedUrl.IsSuccess())
            {
                var authorizationCodeParams = new AuthorizationCodeParams(parsedUrl.Code, parsedUrl.RedirectUri, LoginMethods.Iwa);
                await _authenticationService.LoginWithAuthorizationCodeAsync(authorizationCodeParams).ConfigureAwait(false);

                _logger.LogDebug("Logged in via Windows Integrated Authentication.");
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to log in via Windows Integrated Authentication.");
        }

        return false;
    }
}
