using System.Security.Cryptography;

namespace Sellerex.Algorithm;

/// <summary>
/// A digest and the algorithm that made it. <see cref="Hash"/> is the bare lower-case hex digest;
/// <see cref="ToString"/> gives "algorithm:hex", which <see cref="Parse"/> reads back.
/// </summary>
public sealed class HashValue : IEquatable<HashValue>
{
    public HashValue(string algorithm, string hash)
    {
        Algorithm = algorithm.ToLowerInvariant();
        Hash = hash.ToLowerInvariant();
    }

    public string Algorithm { get; }

    public string Hash { get; }

    public static HashValue Parse(string value)
    {
        var separator = value.IndexOf(':');
        if (separator < 0)
        {
            throw new FormatException($"Unknown hash format: {value}");
        }

        return new HashValue(value[..separator], value[(separator + 1)..]);
    }

    public HashAlgorithm CreateHashAlghorithm() => Algorithm switch
    {
        "md5" => MD5.Create(),
        "sha1" => SHA1.Create(),
        "sha256" => SHA256.Create(),
        "sha384" => SHA384.Create(),
        "sha512" => SHA512.Create(),
        _ => throw new NotSupportedException($"Hash algorithm {Algorithm} is not supported.")
    };

    public static string GetAlgorithmName(HashAlgorithm algorithm) => algorithm switch
    {
        MD5 => "md5",
        SHA1 => "sha1",
        SHA256 => "sha256",
        SHA384 => "sha384",
        SHA512 => "sha512",
        _ => throw new NotSupportedException($"Hash algorithm {algorithm.GetType().Name} is not supported.")
    };

    public override string ToString() => $"{Algorithm}:{Hash}";

    public string ToShortString() => $"{Algorithm}:{Hash[..Math.Min(8, Hash.Length)]}";

    public bool Equals(HashValue? other) => other is not null && Algorithm == other.Algorithm && Hash == other.Hash;

    public override bool Equals(object? obj) => Equals(obj as HashValue);

    public override int GetHashCode() => HashCode.Combine(Algorithm, Hash);

    public static bool operator ==(HashValue? left, HashValue? right) => Equals(left, right);

    public static bool operator !=(HashValue? left, HashValue? right) => !Equals(left, right);
}
