/*
 * Caches price lists fetched from the print server REST client in a private in-memory cache, and
 * each entry expires two minutes after it is stored. Both lookups run under one shared async lock,
 * so the check, fetch and store happen as one step. Concurrent callers wait for that step rather
 * than fetching the same list twice.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Shared.RestApi;
using Microsoft.Extensions.Caching.Memory;
using Nito.AsyncEx;

namespace DesktopClient.Service;

internal class CacheManager
{
    private readonly RestClientApiV3PrintServer _restClientApiV3PrintServer;
    private readonly IMemoryCache _memoryCache = new MemoryCache(new MemoryCacheOptions());
    private readonly AsyncLock _semaphore = new AsyncLock();

    /// <summary>
    /// Absolute expiry drops an entry two minutes after Set, however often it is read in between.
    /// </summary>
    private readonly MemoryCacheEntryOptions _memoryCacheEntryOptions = new MemoryCacheEntryOptions
    {
        AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(2)
    };

    public CacheManager(RestClientApiV3PrintServer restClientApiV3PrintServer)
    {
        _restClientApiV3PrintServer = restClientApiV3PrintServer;
    }

    public async Task<Shared.RestApi.Models.PriceList> GetPriceListAsync(
        string username,
        int? printerId,
        CancellationToken ct = default)
    {
        using (await _semaphore.LockAsync(ct))
        {
            // A null printer maps to 0, so null and 0 share an entry; user "bob" with no printer
            // gives "username_bob_0".
            var key = $"username_{username}_{printerId ?? 0}";
            if (_memoryCache.TryGetValue<Shared.RestApi.Models.PriceList>(key, out var pricelist))
            {
                return pricelist;
            }

            // The name is resolved to a user id first, because the price list request takes the
            // id.
            var user = await _restClientApiV3PrintServer.GetUser(username, ct);
            pricelist = await _restClientApiV3PrintServer.GetPriceList(user.Id, printerId, ct);
            _memoryCache.Set(key, pricelist, _memoryCacheEntryOptions);

            return pricelist;
        }
    }

    public async Task<Shared.RestApi.Models.PriceList> GetPriceListAsync(
        int userId,
        int? printerId,
        CancellationToken ct = default)
    {
        using (await _semaphore.LockAsync(ct))
        {
            // The prefix differs from the name-based overload, so one user looked up by name and
            // by id is cached twice.
            var key = $"userId_{userId}_{printerId ?? 0}";
            if (_memoryCache.TryGetValue<Shared.RestApi.Models.PriceList>(key, out var pricelist))
            {
                return pricelist;
            }

            pricelist = await _restClientApiV3PrintServer.GetPriceList(userId, printerId, ct);
            _memoryCache.Set(key, pricelist, _memoryCacheEntryOptions);

            return pricelist;
        }
    }
}
