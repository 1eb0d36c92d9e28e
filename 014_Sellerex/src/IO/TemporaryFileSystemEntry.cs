using System.Security.Cryptography;
using Sellerex.Algorithm;
using Sellerex.Extensions;

namespace Sellerex.IO;

/// <summary>
/// A file or directory deleted on dispose unless <see cref="CancelDeleteOnDispose"/> was called.
/// </summary>
public abstract class TemporaryFileSystemEntry : IDisposable
{
    private readonly FileSystemInfo _fileSystemInfo;
    private bool _deleteOnDispose = true;
    private bool _disposed;

    protected TemporaryFileSystemEntry(FileSystemInfo fileSystemInfo)
    {
        _fileSystemInfo = fileSystemInfo;
    }

    public string FullName => _fileSystemInfo.FullName;

    public FileSystemInfo FileSystemInfo
    {
        get
        {
            _fileSystemInfo.Refresh();
            return _fileSystemInfo;
        }
    }

    public void CancelDeleteOnDispose() => _deleteOnDispose = false;

    /// <summary>
    /// Hash of the file content, or of the directory tree as <see cref="HashAlgorithmExtensions.CalculcateHashDirectory"/> gives it.
    /// </summary>
    public HashValue CalculateHash(HashAlgorithm algorithm)
    {
        var hash = this is TemporaryDirectory
            ? algorithm.CalculcateHashDirectory(FullName, true)
            : algorithm.CalculateHashFile(FullName);
        return new HashValue(HashValue.GetAlgorithmName(algorithm), hash);
    }

    protected abstract void DeleteEntry();

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        if (_deleteOnDispose && FileSystemInfo.Exists)
        {
            DeleteEntry();
        }
    }
}

public class TemporaryFile : TemporaryFileSystemEntry
{
    /// <summary>
    /// A new empty file in the temp folder.
    /// </summary>
    public TemporaryFile() : this(System.IO.Path.GetTempFileName())
    {
    }

    /// <summary>
    /// Takes charge of the path; the file is not created.
    /// </summary>
    public TemporaryFile(string path) : base(new FileInfo(path))
    {
    }

    protected override void DeleteEntry() => File.Delete(FullName);
}

public class TemporaryDirectory : TemporaryFileSystemEntry
{
    /// <summary>
    /// A new empty directory in the temp folder.
    /// </summary>
    public TemporaryDirectory() : this(Path.GetTemporarySafeFile())
    {
        Create();
    }

    /// <summary>
    /// Takes charge of the path; the directory is not created.
    /// </summary>
    public TemporaryDirectory(string path) : base(new DirectoryInfo(path))
    {
    }

    public void Create() => Directory.CreateDirectory(FullName);

    public void Delete(bool recursive) => Directory.Delete(FullName, recursive);

    protected override void DeleteEntry() => Delete(true);
}
