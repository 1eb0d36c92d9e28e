/*
 * Keeps the Windows print spooler usable. The constructor purges old .SPL files, sets the
 * DisableServerFilePooling registry value to 1 and starts two repeating timers. One timer repeats
 * the spool-folder purge. The other polls the spoolsv process id and raises
 * SpoolerServiceRestarted when a different non-null id appears. EnsureSpoolerIsRunning starts the
 * service on demand and records the new id under the same lock the poller uses. Delete and
 * GetSpoolFile find a job's spool file either by its id-based name or by the nearest creation
 * time.
 */
using System.Diagnostics;
using System.Linq;
using System.Runtime.Versioning;
using System.ServiceProcess;
using System.Timers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32;
using Timer = System.Timers.Timer;

namespace DesktopClient.PrintMonitor.Windows;

[SupportedOSPlatform("windows")]
public class Spooler : IDisposable
{
    internal const string SpoolPath = @"C:\Windows\System32\spool\PRINTERS";
    private const string DisableServerFilePoolingValueName = "DisableServerFilePooling";
    private const string PrintRegKeyPath = @"SYSTEM\CurrentControlSet\Control\Print";
    private const string SpoolerServiceName = "Spooler";
    private const string SpoolerAppName = "spoolsv";
    /// <summary>
    /// One millisecond in ticks (10,000). This is the largest gap allowed between a job's creation
    /// time and a candidate FP*.SPL file's creation time.
    /// </summary>
    private static readonly long maxDelta = TimeSpan.FromMilliseconds(1).Ticks;
    private readonly ILogger _logger;
    private readonly SpoolerOptions _options;
    private readonly Timer _cleanupSpoolFolder;
    private readonly Timer _serviceStateChecker;
    /// <summary>
    /// Guards _lastSpoolerPid, which both the timer thread and EnsureSpoolerIsRunning read and
    /// write.
    /// </summary>
    private readonly object _lock = new();
    private bool _disposedValue;
    /// <summary>
    /// Null when no spoolsv process was found at the last check.
    /// </summary>
    private int? _lastSpoolerPid;
    public event EventHandler? SpoolerServiceRestarted;

    public Spooler(
        ILogger logger,
        IOptions<SpoolerOptions> options)
    {
        _logger = logger;
        _options = options.Value;

        _cleanupSpoolFolder = new Timer(_options.CleanUpSpoolFolderPeriod);
        _cleanupSpoolFolder.Elapsed += OnCleanupSpoolFolderElapsed;
        _cleanupSpoolFolder.Start();

        // The current id is recorded before polling starts. The first tick then compares against
        // the running spooler instead of reporting it as newly started.
        _lastSpoolerPid = this.GetSpoolerPid();
        _serviceStateChecker = new Timer(_options.SpoolerServiceStateCheckPeriod);
        _serviceStateChecker.Elapsed += OnServiceStateCheckerElapsed;
        _serviceStateChecker.Start();

        // Runs one purge immediately, on the constructing thread, rather than waiting a full
        // period for the first timer tick.
        this.CleanUpSpoolFolder();
        this.DisableServerFilePooling();
    }

    /// <summary>
    /// Returns true if the service is already running or reaches Running within the timeout. Any
    /// exception, including the timeout thrown by WaitForStatus, is logged and gives false.
    /// </summary>
    public bool EnsureSpoolerIsRunning(
        TimeSpan timeout)
    {
        try
        {
            using var spoolerService = new ServiceController(SpoolerServiceName);
            if (spoolerService.Status == ServiceControllerStatus.Running)
            {
                return true;
            }

            // Starting the service and recording its id happen under the lock. This way the
            // poller's compare-and-update cannot interleave with the new id being stored.
            lock (this._lock)
            {
                spoolerService.Start();
                spoolerService.WaitForStatus(ServiceControllerStatus.Running, timeout);
                this._lastSpoolerPid = this.GetSpoolerPid();
            }

            this._logger.LogInformation("Spooler service started.");
            return true;
        }
        catch (Exception exc)
        {
            this._logger.LogError(exc, "Starting spooler service failed.");
            return false;
        }
        finally
        {
            this._serviceStateChecker.Start();
        }
    }

    /// <summary>
    /// Opens the Print key for writing, which needs administrator rights. A missing key leaves
    /// things unchanged, and failures are only logged as warnings.
    /// </summary>
    private void DisableServerFilePooling()
    {
        try
        {
            using var printKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(PrintRegKeyPath, true);
            if (printKey is null)
            {
                return;
            }

            var value = printKey.GetValue(DisableServerFilePoolingValueName);
            // Only a stored integer 1 skips the write. No value, another type or another number
            // all fall through and set a DWORD of 1.
            if (value is int iVal)
            {
                if (iVal == 1)
                {
                    return;
                }
            }

            printKey.SetValue(DisableServerFilePoolingValueName, 1, RegistryValueKind.DWord);
            this._logger.LogInformation(
                "{DisableServerFilePoolingValueName} was set to 1",
                DisableServerFilePoolingValueName);
        }
        catch (Exception exc)
        {
            this._logger.LogWarning(
                "Disabling server file pooling failed. | Error={Message}",
                exc.Message);
        }
    }

    #region Cleanup *.SPL files
    private void OnCleanupSpoolFolderElapsed(object? sender, ElapsedEventArgs e)
    {
        this.CleanUpSpoolFolder();
    }

    /// <summary>
    /// Deletes *.SPL files whose creation time is at least CleanFilesOlderThan in the past. With
    /// the 5-day default, a file created 3 days ago is kept and one created 6 days ago is removed.
    /// An exception while enumerating ends the whole pass, while per-file errors are handled in
    /// DeleteSplFile.
    /// </summary>
    private void CleanUpSpoolFolder()
    {
        try
        {
            foreach (var file in Directory.EnumerateFiles(SpoolPath, "*.SPL"))
            {
                var cacheFileInfo = new FileInfo(file);
                if (DateTime.UtcNow - cacheFileInfo.CreationTimeUtc < this._options.CleanFilesOlderThan)
                {
                    // Skip this file as it is lately added.
                    continue;
                }

                DeleteSplFile(file, cacheFileInfo);
            }
        }
        catch (Exception exc)
        {
            this._logger.LogError(
                exc,
                "Cleaning up *.SPL files failed.");
        }
    }

    /// <summary>
    /// Each delete has its own try block, so a failure in the first still lets the second run. The
    /// second delete rebuilds the path from SpoolPath and the bare file name.
    /// </summary>
    private void DeleteSplFile(
        string filePath,
        FileInfo cachedFile)
    {
        try
        {
            cachedFile.Delete();
            this._logger.LogDebug(
                "Hardlink of spool file cleaned up. | File={File}",
                filePath);
        }
        catch (Exception exc)
        {
            this._logger.LogWarning(
                "Error while deleting cached file. | Error={Message} | File={File}",
                exc.Message,
                filePath);
        }

        var originalFile = Path.Combine(
            SpoolPath,
            Path.GetFileName(filePath));
        try
        {
            File.Delete(originalFile);
            this._logger.LogDebug(
                "Spooled file cleaned up. | File={File}",
                filePath);
        }
        catch (Exception exc)
        {
            this._logger.LogWarning(
                "Error while deleting file. | Error={Message} | File={File}",
                exc.Message,
                originalFile);
        }
    }
    #endregion

    /// <summary>
    /// Returns false when no matching spool file is found or when deleting it throws. That
    /// exception is dropped without logging.
    /// </summary>
    internal bool Delete(Job job)
    {
        if (!this.GetSpoolFile(job, out var info))
        {
            return false;
        }

        try
        {
            info.Delete();
            this._logger.LogInformation("'{Name}' spool file deleted", job.Name);
            return true;
        }
        catch
        {
            // swallow
        }

        return false;
    }

    /// <summary>
    /// First tries the id-based name, so job id 42 maps to 00042.SPL. If that file does not exist,
    /// it picks the FP*.SPL file whose creation time is closest to job.Created. On failure, info
    /// still points at the missing id-based file.
    /// </summary>
    internal bool GetSpoolFile(
        Job job,
        out FileInfo info)
    {
        info = new FileInfo(Path.Combine(SpoolPath, $"{job.Id:D05}.SPL"));

        if (!info.Exists)
        {
            var bestMatch = Directory.EnumerateFiles(SpoolPath, "FP*.SPL")
                .Select(f => (
                    Path: f,
                    Delta: Math.Abs(job.Created.Ticks - File.GetCreationTime(f).Ticks)))
                .OrderBy(x => x.Delta).FirstOrDefault();

            // FirstOrDefault on an empty sequence yields a default tuple with a null Path and a
            // zero Delta. A null Path therefore means there were no candidate files.
            if (bestMatch.Path is null)
            {
                job.Log("- no FP*.SPL file found");
                return false;
            }

            // For example, a closest gap of 20,000 ticks (2 ms) exceeds the 10,000-tick limit, so
            // the job is logged and rejected.
            if (bestMatch.Delta > maxDelta)
            {
                job.Log(
                    $"creation time {job.Created} differs from job file '{Path.GetFileName(bestMatch.Path)}' creation time by {TimeSpan.FromTicks(bestMatch.Delta)}");
                return false;
            }

            info = new FileInfo(bestMatch.Path);
        }

        return true;
    }

    /// <summary>
    /// Returns the id of the first spoolsv process, or null when there is none or enumeration
    /// throws.
    /// </summary>
    private int? GetSpoolerPid()
    {
        try
        {
            var spoolerProcess = Process.GetProcessesByName(SpoolerAppName)
                .FirstOrDefault();
            return spoolerProcess?.Id;
        }
        catch (Exception exc)
        {
            this._logger.LogWarning(exc, "Failed to get spooler process ID.");
            return null;
        }
    }

    #region Spooler status Timer elapsed
    private void OnServiceStateCheckerElapsed(object? sender, ElapsedEventArgs e)
    {
        try
        {
            var spoolerPid = this.GetSpoolerPid();
            lock (this._lock)
            {
                // A null id means the spooler is not running right now. A stop is therefore never
                // reported, and the last known id stays recorded.
                if (spoolerPid is null || spoolerPid == this._lastSpoolerPid)
                {
                    return;
                }

                // Tells a changed id apart from a first appearance after no id had been recorded.
                // This affects only the log message, since both cases raise the event.
                if (this._lastSpoolerPid is not null && spoolerPid is not null)
                {
                    this._logger.LogInformation(
                        "Spooler restarted | OldPid={OldPid} | NewPid={NewPid}",
                        this._lastSpoolerPid,
                        spoolerPid);
                }
                else if (spoolerPid is not null)
                {
                    this._logger.LogInformation(
                        "Spooler process started | Pid={NewPid}",
                        spoolerPid);
                }

                this._lastSpoolerPid = spoolerPid;
            }

            // Raised outside the lock, so handlers that take time or call back into this class do
            // not block the next poll.
            this.SpoolerServiceRestarted?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception exc)
        {
            this._logger.LogError(exc, "Error while checking spooler service state.");
        }
    }
    #endregion

    /// <summary>
    /// Unsubscribes and disposes both timers once. The flag makes repeated Dispose calls do
    /// nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!this._disposedValue)
        {
            if (disposing)
            {
                this._cleanupSpoolFolder.Elapsed -= OnCleanupSpoolFolderElapsed;
                this._cleanupSpoolFolder.Dispose();

                this._serviceStateChecker.Elapsed -= OnServiceStateCheckerElapsed;
                this._serviceStateChecker.Dispose();
            }

            this._disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        this.Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
