/*
 * Builds an OidcClient for the print server connection. It looks up the client credentials for the
 * server address and starts a loopback SystemBrowser so that its redirect URI is known. It then
 * sets the authorize and token endpoints itself, from the connection's address and port. Each
 * CreateAsync call starts a new browser listener, so every client it returns gets its own redirect
 * port.
 */
namespace DesktopClient.Agent.Library.Providers.Authentication;


using Duende.IdentityModel.Jwk;
using Duende.IdentityModel.OidcClient;
using Microsoft.Extensions.Logging;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Security.OAuth2;
using DesktopClient.Shared.RestApi;

internal class OidcClientFactory
{
    private readonly IConnectionInfoProvider _connectionInfoProvider;
    private readonly IClientInfoProvider<RestClientApiV3PrintServer> _clientInfoProvider;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILoggerFactory _loggerFactory;
    private readonly UserOAuthScopesProvider _userOAuthScopesProvider;
    private readonly ITranslationProvider _translationProvider;

    public OidcClientFactory(
        IPrintServerConnectionInfoProvider connectionInfoProvider,
        IClientInfoProvider<RestClientApiV3PrintServer> clientInfoProvider,
        IHttpClientFactory httpClientFactory,
        ILoggerFactory loggerFactory,
        UserOAuthScopesProvider userOAuthScopesProvider,
        ITranslationProvider translationProvider)
    {
        _connectionInfoProvider = connectionInfoProvider;
        _clientInfoProvider = clientInfoProvider;
        _httpClientFactory = httpClientFactory;
        _loggerFactory = loggerFactory;
        _userOAuthScopesProvider = userOAuthScopesProvider;
        _translationProvider = translationProvider;
    }

    public async Task<OidcClient> CreateAsync()
    {
        var connectionInfo = _connectionInfoProvider.ConnectionInfo;
        // Client id and secret are looked up by the same address that the endpoints below are
        // built from, so the credentials match the server the client will talk to.
        var clientInfo = await _clientInfoProvider.GetClientInfoAsync(connectionInfo.Address);

        var browser = new SystemBrowser(_translationProvider);
        // The browser has to be started before the options are built, because StartAsync picks the
        // port and sets RedirectUri, which is null until then.
        await browser.StartAsync();

        // LoadProfile is false, so the client does not call a user-info endpoint, which is not
        // configured here. Token requests go through the named "no-auth" HttpClient.
        return new(new()
        {
            // The OIDC endpoint default configuration loaded from the disco endpoint needs to be overridden
            // Because the Hostname used by the client, can differ to the ones defined in the print server Configuration
            // Without the override, those Urls can be invalid and the client unable to connect to the token endpoint
            ClientId = clientInfo.ClientId,
            ClientSecret = clientInfo.ClientSecret,
            LoggerFactory = _loggerFactory,
            RedirectUri = browser.RedirectUri,
            Scope = _userOAuthScopesProvider.GetScopes(),
            LoadProfile = false,
            HttpClientFactory = _ => _httpClientFactory.CreateClient("no-auth"),
            ProviderInformation = new()
            {
                AuthorizeEndpoint = WellKnownEndpoints.AuthorizeEndpoint(connectionInfo.Address, connectionInfo.Port).ToString(),
                TokenEndpoint = WellKnownEndpoints.TokenEndpoint(connectionInfo.Address, connectionInfo.Port).ToString(),
                KeySet = new JsonWebKeySet(),
                IssuerName = "Skip"
            },
            Browser = browser
        });
    }
}
