/*
 * Declares client registration handling keyed by server address: get, refresh or clear one
 * server's client info, or clear all of it. The generic variant binds a provider to one IAuthApi
 * type.
 */
using DesktopClient.Shared.RestApi;

namespace DesktopClient.Shared.Security.OAuth2;

public interface IClientInfoProvider
{
    Task<ClientInfo> GetClientInfoAsync(string serverAddress, CancellationToken ct=default);
    Task<ClientInfo> RefreshClientInfoAsync(string serverAddress, CancellationToken ct=default);
    Task ClearClientInfoAsync(string serverAddress, CancellationToken ct=default);
    /// <summary>
    /// Takes neither a server address nor a cancellation token.
    /// </summary>
    Task ClearClientInfoAllAsync();
}

/// <summary>
/// Client registration with the server of one API.
/// </summary>
public interface IClientInfoProvider<T> : IClientInfoProvider where T : IAuthApi
{
}
