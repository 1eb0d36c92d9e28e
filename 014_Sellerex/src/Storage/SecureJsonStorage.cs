using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using Sellerex.Storage.SecureStorage;

namespace Sellerex.Storage;

/// <summary>
/// A <see cref="JsonStorage"/> whose file is encrypted with AES-GCM. The key lives beside the file
/// ("&lt;file&gt;.key"), readable by its owner only, and on Windows is also protected by DPAPI for the
/// current user.
/// </summary>
public class SecureJsonStorage : JsonStorage
{
    private const int NonceSize = 12;
    private const int TagSize = 16;

    public SecureJsonStorage(ISecuredStorageFileProvider fileProvider, ILogger<SecureJsonStorage> logger)
        : base(fileProvider.GetFilePath, logger)
    {
    }

    protected override string ReadText(string path) => Decrypt(File.ReadAllBytes(path), path);

    protected override void WriteText(string path, string text)
    {
        var key = GetOrCreateKey(path);
        var plain = Encoding.UTF8.GetBytes(text);
        var data = new byte[NonceSize + TagSize + plain.Length];
        var nonce = data.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(key, TagSize);
        aes.Encrypt(nonce, plain, data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize));
        var temp = path + ".tmp";
        File.WriteAllBytes(temp, data);
        File.Move(temp, path, true);
    }

    /// <summary>
    /// The JSON text of an encrypted storage file's content; also used to read it as configuration.
    /// </summary>
    public static string Decrypt(byte[] data, string storageFilePath)
    {
        if (data.Length == 0)
        {
            return string.Empty;
        }

        var key = ReadKey(GetKeyFilePath(storageFilePath));
        var plain = new byte[data.Length - NonceSize - TagSize];
        using var aes = new AesGcm(key, TagSize);
        aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plain);
        return Encoding.UTF8.GetString(plain);
    }

    public static string GetKeyFilePath(string storageFilePath) => storageFilePath + ".key";

    private static byte[] GetOrCreateKey(string storageFilePath)
    {
        var keyFile = GetKeyFilePath(storageFilePath);
        if (File.Exists(keyFile))
        {
            return ReadKey(keyFile);
        }

        var key = RandomNumberGenerator.GetBytes(32);
        var stored = OperatingSystem.IsWindows()
            ? ProtectedData.Protect(key, null, DataProtectionScope.CurrentUser)
            : key;
        using (var stream = OperatingSystem.IsWindows()
                   ? new FileStream(keyFile, FileMode.CreateNew)
                   : new FileStream(keyFile, new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write, UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite }))
        {
            stream.Write(stored);
        }

        return key;
    }

    private static byte[] ReadKey(string keyFile)
    {
        var stored = File.ReadAllBytes(keyFile);
        return OperatingSystem.IsWindows()
            ? ProtectedData.Unprotect(stored, null, DataProtectionScope.CurrentUser)
            : stored;
    }
}
