// Stands in for the NuGet package FileWatcherEx (not served here): FileSystemWatcherEx and
// FileChangedEvent as PrinterDriverCore and the service call them, over System.IO.FileSystemWatcher.
namespace FileWatcherEx;

public enum ChangeType
{
    CHANGED,
    CREATED,
    DELETED,
    RENAMED,
}

public class FileChangedEvent
{
    public ChangeType ChangeType { get; set; }
    public string FullPath { get; set; } = string.Empty;
    public string? OldFullPath { get; set; }
}

public delegate void DelegateOnChanged(object? sender, FileChangedEvent e);

public class FileSystemWatcherEx : IDisposable
{
    private readonly Action<string>? _logger;
    private FileSystemWatcher? _watcher;

    public string FolderPath { get; set; }
    public bool IncludeSubdirectories { get; set; }
    public string Filter { get; set; } = "*.*";

    public event DelegateOnChanged? OnChanged;
    public event DelegateOnChanged? OnCreated;
    public event DelegateOnChanged? OnDeleted;

    public FileSystemWatcherEx(string folderPath = "", Action<string>? logger = null)
    {
        FolderPath = folderPath;
        _logger = logger;
    }

    public void Start()
    {
        if (!Directory.Exists(FolderPath))
            return;

        _watcher = new FileSystemWatcher(FolderPath, Filter)
        {
            IncludeSubdirectories = IncludeSubdirectories,
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size,
        };
        _watcher.Changed += (_, e) => Raise(OnChanged, ChangeType.CHANGED, e.FullPath);
        _watcher.Created += (_, e) => Raise(OnCreated, ChangeType.CREATED, e.FullPath);
        _watcher.Deleted += (_, e) => Raise(OnDeleted, ChangeType.DELETED, e.FullPath);
        _watcher.Renamed += (_, e) =>
        {
            Raise(OnDeleted, ChangeType.DELETED, e.OldFullPath);
            Raise(OnCreated, ChangeType.CREATED, e.FullPath);
        };
        _watcher.Error += (_, e) => _logger?.Invoke(e.GetException().Message);
        _watcher.EnableRaisingEvents = true;
    }

    public void Stop()
    {
        if (_watcher is not null)
            _watcher.EnableRaisingEvents = false;
    }

    private void Raise(DelegateOnChanged? handler, ChangeType type, string fullPath)
    {
        _logger?.Invoke($"{type}: {fullPath}");
        handler?.Invoke(this, new FileChangedEvent { ChangeType = type, FullPath = fullPath });
    }

    public void Dispose()
    {
        _watcher?.Dispose();
        _watcher = null;
    }
}
