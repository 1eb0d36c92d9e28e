using DesktopClient.Shared.RestApi.Models.Authentication;

namespace DesktopClient.Shared.RestApi;

/// <summary>
/// Client registration and token endpoints of a server API.
/// </summary>
public interface IAuthApi
{
    string ServerAddress { get; }

    Task<ClientInfo> GetClients(ClientsRequest clientRequest, CancellationToken ct = default);

    Task<OAuth2Token> GetToken(OAuth2Request oauth2Request, CancellationToken ct = default);
}
