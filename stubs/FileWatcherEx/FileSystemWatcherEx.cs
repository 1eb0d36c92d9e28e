// Stands in for the NuGet package FileWatcherEx (not served here): FileSystemWatcherEx and
// FileChangedEvent as PrinterDriverCore and the service call them, over System.IO.FileSystemWatcher.
namespace FileWatcherEx;

public class FileChangedEvent
{
    public string FullPath { get; set; } = string.Empty;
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
        _watcher.Changed += (_, e) => Raise(OnChanged, "Changed", e.FullPath);
        _watcher.Created += (_, e) => Raise(OnCreated, "Created", e.FullPath);
        _watcher.Deleted += (_, e) => Raise(OnDeleted, "Deleted", e.FullPath);
        _watcher.Renamed += (_, e) =>
        {
            Raise(OnDeleted, "Deleted", e.OldFullPath);
            Raise(OnCreated, "Created", e.FullPath);
        };
        _watcher.Error += (_, e) => _logger?.Invoke(e.GetException().Message);
        _watcher.EnableRaisingEvents = true;
    }

    private void Raise(DelegateOnChanged? handler, string change, string fullPath)
    {
        _logger?.Invoke($"{change}: {fullPath}");
        handler?.Invoke(this, new FileChangedEvent { FullPath = fullPath });
    }

    public void Dispose()
    {
        _watcher?.Dispose();
        _watcher = null;
    }
}
