/*
 * Keeps client info per server address in secure JSON storage under one named section, starting
 * from an empty dictionary whose keys match regardless of case.
 */
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models;
using Microsoft.Extensions.Logging;
using Sellerex.Storage;

namespace DesktopClient.Shared.Security.OAuth2;

/// <summary>
/// Keys compare ordinally ignoring case, so "Server" and "server" share one entry.
/// </summary>
public class CaseInsensitiveDictionary<V> : Dictionary<string, V>
{
    public CaseInsensitiveDictionary()
        : base(StringComparer.OrdinalIgnoreCase)
    {
    }

    public CaseInsensitiveDictionary(IDictionary<string, V> dictionary)
        : base(dictionary, StringComparer.OrdinalIgnoreCase)
    {
    }
}

internal class ClientInfoStorage(
    ILogger<ClientInfoStorage> logger,
    SecureJsonStorage secureStorage,
    string sectionName)
    : ScopedSecureStorage<CaseInsensitiveDictionary<ClientInfo>>(logger, secureStorage, sectionName, new()),
        IClientInfoStorage;
