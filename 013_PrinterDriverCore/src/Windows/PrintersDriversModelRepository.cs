/*
 * Keeps an in-memory index from printer model name to the inf driver packages that offer it, built
 * from every printer-class inf file under one directory. InitializeAsync starts a file watcher and
 * loads the index once. After that, each change, creation or deletion of an inf file reloads the
 * whole index on a background task. One lock on the index serializes reloads and lookups, so a
 * lookup never sees a half-built index.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PrinterDriverCore.Drivers;
using PrinterDriverCore.Models;

namespace PrinterDriverCore.Windows
{
    public class PrinterDriversModelRepositoryOptions
    {
        /// <summary>
        /// Defaults to the INF folder beside the system folder, for example C:\Windows\INF for
        /// C:\Windows\System32; indexing with [0] throws if no such folder exists.
        /// </summary>
        public string InfDirectory { get; set; } = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.System)).GetDirectories("INF")[0].FullName;
    }

    class PrintersDriversModelRepository : IPrinterDriversModelRepository
    {
        private readonly Dictionary<string, List<PrinterDriverInfo>> _modelName2PrinterDriverInfoList = new();

        private readonly DirectoryInfo _infDirectory;
        private readonly ILogger _logger;
        private readonly FileWatcherEx.FileSystemWatcherEx _watcher;

        public PrintersDriversModelRepository(ILogger<PrintersDriversModelRepository> logger, IOptions<PrinterDriversModelRepositoryOptions> options)
        {
            _logger = logger;
            _infDirectory = new DirectoryInfo(options.Value.InfDirectory);

            _watcher = new FileWatcherEx.FileSystemWatcherEx(_infDirectory.FullName);
            _watcher.IncludeSubdirectories = true;
            _watcher.Filter = "*.inf";
            _watcher.OnChanged += (s, e) =>
            {
                OnInfFolderChanged();
            };
            _watcher.OnCreated += (s, e) =>
            {
                OnInfFolderChanged();
            };
            _watcher.OnDeleted += (s, e) =>
             {
                 OnInfFolderChanged();
             };
        }

        private void OnInfFolderChanged()
        {
            // Reloads are fire-and-forget, so several quick changes queue several full reloads
            // that take turns on the lock.
            Task.Run(LoadInfFiles);
        }

        public Task InitializeAsync(CancellationToken ct)
        {
            // The watcher starts before the first load, so files changed during loading still
            // trigger a reload.
            _watcher.Start();
            LoadInfFiles();
            return Task.CompletedTask;
        }

        private void LoadInfFiles()
        {
            lock (_modelName2PrinterDriverInfoList)
            {
                _modelName2PrinterDriverInfoList.Clear();
                // Unreadable files, and files whose text lacks the printer class GUID, are skipped
                // before parsing.
                foreach (var (infFile, content) in _infDirectory
                    .EnumerateFiles("*.inf", SearchOption.AllDirectories)
                    .Select(x => (x, TryReadInfFile(x)))
                    .Where(x => x.Item2 != null && x.Item2.Contains(WellKnownInfClassGuid.PrinterGuid)))
                {
                    PrinterInfModelParser parser;
                    try
                    {
                        parser = PrinterInfModelParser.ParserFromString(content);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "Parsing inf file failed. | InfFile={InfFile} | Error={Message}", infFile.FullName, e.Message);
                        // A malformed inf is logged and skipped, so one bad file does not abort
                        // the whole reload.
                        continue;
                    }

                    // A model offered by several inf files ends up with one entry per file, in
                    // enumeration order.
                    foreach (var model in parser.GetModelsForCurrentEnvironment())
                    {
                        if (!_modelName2PrinterDriverInfoList.TryGetValue(model, out var printerDriverInfoList))
                        {
                            printerDriverInfoList = new List<PrinterDriverInfo>();
                            _modelName2PrinterDriverInfoList.Add(model, printerDriverInfoList);
                        }

                        printerDriverInfoList.Add(new PrinterDriverInfo { SetupFile = infFile.FullName, Version = parser.DriverVersion, Model = model });
                    }
                }
            }
        }

        /// <summary>
        /// Only IO and access errors become null; any other exception propagates out of the reload.
        /// </summary>
        private string TryReadInfFile(FileInfo infFile)
        {
            try
            {
                return File.ReadAllText(infFile.FullName);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                _logger.LogError(e, "Reading inf file failed. | InfFile={InfFile} | Error={Message}", infFile.FullName, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Matches the version exactly; when several files offer the same model and version, the
        /// first loaded entry is returned.
        /// </summary>
        public virtual bool TryToGetPrinterDriverInfo(string model, Version version, out PrinterDriverInfo printerDriverInfo)
        {
            printerDriverInfo = null;
            lock (_modelName2PrinterDriverInfoList)
            {
                if (_modelName2PrinterDriverInfoList.TryGetValue(model, out var printerDriverInfoList))
                {
                    printerDriverInfo = printerDriverInfoList.Find(x => x.Version == version);
                    return printerDriverInfo != null;
                }

                return false;
            }
        }
    }
}
