/*
 * Keeps an in-memory index of PPD printer models parsed from the configured folders, and rebuilds
 * it whenever a watched file changes. The constructor creates one watcher per folder,
 * InitializeAsync starts them and does the first load, and each matching event runs
 * LoadModelsAsync again. That reload fills two maps under a single async lock: manufacturer to
 * version to a set of models, and nickname to version to a model. The two lookup methods take the
 * same lock, so they wait while a reload is in progress.
 */
using System.Collections.Concurrent;
using System.Runtime.Versioning;
using Microsoft.Extensions.Options;
using Nito.AsyncEx;
using PrinterDriverCore.Drivers;
using Sellerex.Async;
using Sellerex.Extensions;
using FileSystemWatcherEx = FileWatcherEx.FileSystemWatcherEx;

namespace PrinterDriverCore.MacOs;

/*
 * Actually a bit of a naive implementation, but enough to get the job done
 * - but will suffer if a driver frequently changes for whatever reason
 * - but will also suffer if there is a tonne of driver files
 * 
 * Iterates through PPD folders on initialization and then on any
 * Changed/Created/Deleted event throughout those PPD directories
 */
[SupportedOSPlatform("macos")]
internal sealed class PpdModelsRepository : IPrinterDriversModelRepository, IDisposable
{
    private readonly PpdModelsRepositoryOptions      _options;
    private readonly AsyncLock                       _lock                  = new();
    private readonly Dictionary<string, PpdManufaturerRepository> _ppdRepository = new();
    private          FileSystemWatcherEx[]           _watchers;
    private readonly TaskHandler                     _folderChangedTaskExecutor;

    // Friendly (Nick) Name => Version => Model
    //
    // Manufacturers may purport to have all the same names, but the manufacturers
    // may have different versions of these models.
    // Hence the trie version
    private readonly Dictionary<string, Dictionary<Version, PpdModel>> _name2PpdModel = new();

    /// <summary>
    /// Watchers are created here but only started in InitializeAsync, so the executor assigned
    /// after them exists before any event can reach OnPpdFolderChanged.
    /// </summary>
    public PpdModelsRepository(PpdModelsRepositoryOptions options)
    {
        _options                   = options;
        InitializeWatchers();
        _folderChangedTaskExecutor = new(() => LoadModelsAsync(CancellationToken.None));
    }

    private void InitializeWatchers()
    {
        _watchers = _options.PpdWatchParams.Select(ppdFileDirectory =>
        {
            // A missing folder is created so the watcher has a path to watch, even before any
            // driver is installed there.
            if (!Directory.Exists(ppdFileDirectory.Directory))
            {
                Directory.CreateDirectory(ppdFileDirectory.Directory);
            }
            
            var w = new FileSystemWatcherEx(string.Empty, null)
            {
                FolderPath            = ppdFileDirectory.Directory,
                IncludeSubdirectories = true,
                Filter                = ppdFileDirectory.FilePattern
            };
            w.OnChanged += (_, e) => OnPpdFolderChanged(ppdFileDirectory, e);
            w.OnCreated += (_, e) => OnPpdFolderChanged(ppdFileDirectory, e);
            w.OnDeleted += (_, e) => OnPpdFolderChanged(ppdFileDirectory, e);
            return w;
        }).ToArray();
    }

    private void OnPpdFolderChanged(PpdWatchParams ppdFileFolder, FileWatcherEx.FileChangedEvent e)
    {
        // Applies the same path filter that the load uses. With PathMustContain "Ppds", a change
        // to Drivers/x/Ppds/a.ppd triggers a reload and a change to Drivers/x/readme.txt does not.
        if (string.IsNullOrEmpty(ppdFileFolder.PathMustContain) || e.FullPath.Contains(ppdFileFolder.PathMustContain))
        {
            _folderChangedTaskExecutor.Execute();
        }
    }

    /// <summary>
    /// Must be called once before lookups; until then both maps are empty and no events are
    /// watched.
    /// </summary>
    public Task InitializeAsync(CancellationToken ct)
    {
        _watchers.ForEach(watcher => watcher.Start());
        return LoadModelsAsync(ct);
    }

    private async Task LoadModelsAsync(CancellationToken ct)
    {
        // Both maps are cleared and rebuilt while the lock is held, so readers never see a
        // half-loaded index.
        using (await _lock.LockAsync(ct))
        {
            _ppdRepository.Clear();
            _name2PpdModel.Clear();
            // Folders deleted after start-up are skipped rather than making GetFiles throw.
            foreach (var directory in _options.PpdWatchParams.Where(dir => Directory.Exists(dir.Directory)))
            {
                foreach (var ppdModel in Directory.GetFiles(directory.Directory, directory.FilePattern,
                             SearchOption.AllDirectories)
                             .Where(file => string.IsNullOrEmpty(directory.PathMustContain) || file.Contains(directory.PathMustContain))
                             .Select(file =>
                             {
                                 // Files that fail to parse or read yield null and are filtered out
                                 // on the next step, so one bad file never stops the load.
                                 try
                                 {
                                     // The out value is returned whatever TryParse reports; the
                                     // null filter below removes models that were not produced.
                                     PpdModel.TryParse(file, out var m);
                                     return m;
                                 }
                                 catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                                 {
                                     return null;
                                 }
                             })
                             .Where(ppdModel => ppdModel != null))
                {
                    AddModelToPpdRepository(ppdModel);
                    AddToName2ModelRepository(ppdModel);
                }
            }
        }
     }

    /// <summary>
    /// When two files share a nickname and version, the file enumerated later replaces the earlier
    /// one.
    /// </summary>
    private void AddToName2ModelRepository(PpdModel ppdModel)
    {
        if (_name2PpdModel.TryAdd(ppdModel.NickName, new Dictionary<Version, PpdModel>
            {
                { ppdModel.Version, ppdModel }
            }))
        {
            return;
        }

        _name2PpdModel[ppdModel.NickName][ppdModel.Version] = ppdModel;
    }

    /// <summary>
    /// Unlike the nickname map, several models can share one manufacturer and version; they collect
    /// in a set under that version.
    /// </summary>
    private void AddModelToPpdRepository(PpdModel ppdModel)
    {
        if (_ppdRepository.TryAdd(ppdModel.Manufacturer, CreateManufacturerRepository(ppdModel)))
        {
            return;
        }

        var version2Model = _ppdRepository[ppdModel.Manufacturer].Version2PpdModel;
        if (version2Model.TryAdd(ppdModel.Version, new HashSet<PpdModel>
            {
                ppdModel
            }))
        {
            return;
        }

        version2Model[ppdModel.Version].Add(ppdModel);
    }

    /// <summary>
    /// Builds a new manufacturer entry whose only version holds a set containing just this model.
    /// </summary>
    private static PpdManufaturerRepository CreateManufacturerRepository(PpdModel model)
        => new(new()
        {
            {
                model.Version, new()
                {
                    model
                }
            }
        });

    /// <summary>
    /// Returns null when the manufacturer or version is unknown.
    /// </summary>
    public async Task<HashSet<PpdModel>> TryToGetManufacturerRepositoryAsync(string manufacturer, Version version)
    {
        using (await _lock.LockAsync())
        {
            return _ppdRepository.TryGetValue(manufacturer, out var versions) && versions.Version2PpdModel.TryGetValue(version, out var drivers)
                ? drivers
                : null;
        }
    }

    /// <summary>
    /// A nickname or version that is not loaded makes the dictionary indexer throw
    /// KeyNotFoundException.
    /// </summary>
    public async Task<PpdModel> GetPpdModelAsync(string model, Version version)
    {
        using (await _lock.LockAsync())
        {
            return _name2PpdModel[model][version];
        }
    }

    /// <summary>
    /// Only the watchers are released; the maps and the lock stay as they are.
    /// </summary>
    public void Dispose()
    {
        _watchers.ForEach(watcher => watcher.Dispose());
    }
}
