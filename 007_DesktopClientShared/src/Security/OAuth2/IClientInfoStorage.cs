using DesktopClient.Shared.RestApi;

namespace DesktopClient.Shared.Security.OAuth2;

/// <summary>
/// Client registrations per server address, kept in the secure storage.
/// </summary>
public interface IClientInfoStorage
{
    CaseInsensitiveDictionary<ClientInfo> Value { get; }
    void Persist();
    void Clear();
}
