namespace Sellerex.Storage.SecureStorage;

/// <summary>
/// Path of the plain storage file.
/// </summary>
public interface IStorageFileProvider
{
    string GetFilePath();
}

/// <summary>
/// Path of the encrypted storage file.
/// </summary>
public interface ISecuredStorageFileProvider
{
    string GetFilePath();
}
