using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sellerex.Storage;

/// <summary>
/// One value kept under a scope of a <see cref="JsonStorage"/>, loaded when created.
/// </summary>
public class ScopedStorage<T>
{
    private readonly ILogger _logger;
    private readonly JsonStorage _storage;
    private readonly string _scope;
    private readonly string _defaultValue;

    public ScopedStorage(ILogger logger, JsonStorage storage, string scope, T defaultValue)
    {
        _logger = logger;
        _storage = storage;
        _scope = scope;
        // A snapshot, so Clear gives the default back even after the instance was changed.
        _defaultValue = JsonConvert.SerializeObject(defaultValue);
        Value = Load();
    }

    public T Value { get; set; }

    public void Persist() => Persist(Value);

    public void Persist(T value)
    {
        Value = value;
        _storage.Set(_scope, value is null ? null : JToken.FromObject(value));
    }

    public void Clear()
    {
        _storage.Remove(_scope);
        Value = DefaultValue();
    }

    private T Load()
    {
        try
        {
            var token = _storage.Get(_scope);
            if (token is not null)
            {
                return token.ToObject<T>()!;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Reading stored value failed. | Scope={Scope} | Error={Message}", _scope, ex.Message);
        }

        return DefaultValue();
    }

    private T DefaultValue() => JsonConvert.DeserializeObject<T>(_defaultValue, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace })!;
}

/// <summary>
/// A <see cref="ScopedStorage{T}"/> in the encrypted storage.
/// </summary>
public class ScopedSecureStorage<T> : ScopedStorage<T>
{
    public ScopedSecureStorage(ILogger logger, SecureJsonStorage storage, string scope, T defaultValue)
        : base(logger, storage, scope, defaultValue)
    {
    }
}
