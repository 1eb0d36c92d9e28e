/*
 * Caches OAuth2 client registrations per server address and registers with the auth API only when
 * no entry is stored. Every public method takes one shared async lock, so reads, registrations and
 * removals run one at a time. Two concurrent lookups for a new server therefore cause a single
 * GetClients call. Refreshing drops the entry and then follows the same lookup path as a normal
 * get.
 */
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Nito.AsyncEx;
using Sellerex.Storage;

namespace DesktopClient.Shared.Security.OAuth2;

internal class ClientInfoProvider<AuthApi>(
    ILogger<ClientInfoProvider<AuthApi>> logger,
    AuthApi authApiProvider,
    IClientInfoStorage clientInfoStorage,
    IOptions<AppOptions> appOptions)
    : IClientInfoProvider<AuthApi>
    where AuthApi : IAuthApi
{
    private readonly AsyncLock _asyncLock = new();

    /// <summary>
    /// Built once per provider from app options. The same request is sent for every server address,
    /// which only keys the cache.
    /// </summary>
    private readonly ClientsRequest _clientsRequest = new()
    {
        ClientName = appOptions.Value.BrandedAppName,
        SoftwareVersion = appOptions.Value.Version.ToString(),
        SoftwareId = appOptions.Value.SoftwareId,
        Scope = WellKnownOAuthScope.ClientScope,
    };

    public async Task<ClientInfo> RefreshClientInfoAsync(string serverAddress, CancellationToken ct = default)
    {
        using (await _asyncLock.LockAsync(ct))
        {
            // The entry is removed and persisted before re-registering, so if GetClients fails the
            // old entry stays gone.
            clientInfoStorage.Value.Remove(serverAddress);
            clientInfoStorage.Persist();

            return await GetClientInfoInternally(serverAddress, ct);
        }
    }

    public async Task ClearClientInfoAsync(string serverAddress, CancellationToken ct = default)
    {
        using (await _asyncLock.LockAsync(ct))
        {
            clientInfoStorage.Value.Remove(serverAddress);
            clientInfoStorage.Persist();
        }
    }

    public async Task ClearClientInfoAllAsync()
    {
        using (await _asyncLock.LockAsync())
        {
            // Takes no cancellation token, so it waits until the lock is free.
            clientInfoStorage.Clear();
        }
    }

    public async Task<ClientInfo> GetClientInfoAsync(string serverAddress, CancellationToken ct = default)
    {
        using (await _asyncLock.LockAsync(ct))
        {
            return await GetClientInfoInternally(serverAddress, ct);
        }
    }

    /// <summary>
    /// Expects the caller to hold _asyncLock and does not take it itself, since AsyncLock is not
    /// reentrant.
    /// </summary>
    private async Task<ClientInfo> GetClientInfoInternally(string serverAddress, CancellationToken ct)
    {
        if (clientInfoStorage.Value.TryGetValue(serverAddress, out var clientInfo))
        {
            return clientInfo;
        }

        try
        {
            clientInfoStorage.Value[serverAddress] = await authApiProvider.GetClients(_clientsRequest, ct);

            clientInfoStorage.Persist();

            return clientInfoStorage.Value[serverAddress];
        }
        catch (Exception exception)
        {
            logger.LogError("Getting client info failed. | Error={Message}", exception.Message);
            throw;
        }
    }
}
