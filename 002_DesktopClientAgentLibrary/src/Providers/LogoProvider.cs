/*
 * Keeps a downloaded custom logo in step with the server's personalization settings and tells
 * subscribers which logo file to show. RefreshLogoAsync compares the configured logo URL with the
 * URL saved in LogoScopedStorage. A new URL downloads the file, moves it into the user application
 * folder and persists both URL and path; a removed URL deletes the file and clears storage. The
 * refresh runs on initialization, on reconnect, on server synchronization, and when a config
 * change removes the URL. GetLogo prefers the stored custom file and falls back to the brand logo
 * a subclass supplies.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.RestApi;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Library.Providers;

public abstract class LogoProvider : IAsyncInitializable
{
    private readonly ServerConfigService _serverConfigService;
    private readonly LogoScopedStorage _storage;
    private readonly RestClientApiV3PrintServer _restApiClient;
    protected readonly ILogger<LogoProvider> _logger;

    public event EventHandler<LogoChangedEventArgs> LogoChanged;
    public event EventHandler<NeedsServerSyncEventArgs> SynchronizationRequested;

    protected LogoProvider(
        ILogger<LogoProvider> logger,
        IOptions<LogoProviderOptions> options,
        LogoScopedStorage storage,
        ServerConfigService serverConfigService,
        RestClientApiV3PrintServer restApiClient
    )
    {
        _logger = logger;
        Options = options.Value;
        _serverConfigService = serverConfigService;
        _restApiClient = restApiClient;

        _storage = storage;

        _serverConfigService.ServerConfigChanged += OnServerConfigChanged;
    }

    protected LogoProviderOptions Options { get; }

    public abstract string GetBrandLogo();

    public Task OnInitializingAsync() => RefreshLogoAsync();

    public Task OnReconnectingAsync() => RefreshLogoAsync();

    private void OnServerConfigChanged(object sender, ServerConfigChanged e)
    {
        // A removed URL needs only a local delete, so the refresh runs at once; a set URL raises
        // SynchronizationRequested instead of downloading here.
        if (e.LogoChanged)
        {
            if (e.ServerConfig.Personalization.LogoUrl == null)
            {
                RefreshLogoAsync();
            }
            else
            {
                SynchronizationRequested?.Invoke(this, new NeedsServerSyncEventArgs(false));
            }
        }
    }

    private async Task RefreshLogoAsync()
    {
        var config = _serverConfigService.ServerConfig;
        // Downloads only when a URL is set and differs from the stored one. Example: stored "a"
        // and configured "b" downloads; configured "a" does nothing.
        if (config.Personalization.LogoUrl != null && !config.Personalization.LogoUrl.Equals(_storage.Value.Url))
        {
            // The download goes to a temporary file, and the stream is closed before the move. If
            // DownloadLogo throws, nothing below runs and the stored logo and URL are unchanged.
            var logo = Sellerex.Path.GetTemporarySafeFile();
            using (var fileStream = new FileStream(logo, FileMode.Create))
            {
                await _restApiClient.DownloadLogo(
                    config.Personalization.LogoUrl,
                    fileStream,
                    Options.MaxLogoSize);
            }
            // SaveCustomLogo catches its own errors, so the event and the URL save still run after
            // a failed move. In that case the stored path points to no file, and GetLogo falls
            // back to the brand logo.
            SaveCustomLogo(logo);
            LogoChanged?.Invoke(this, new LogoChangedEventArgs { Source = GetLogo() });
            // The URL is stored only after the file step, so a download that throws leaves the old
            // URL and the next refresh tries again.
            _storage.Value.Url = config.Personalization.LogoUrl;
            _storage.Persist();
        }
        else if (config.Personalization.LogoUrl == null && !string.IsNullOrEmpty(_storage.Value.Url))
        {
            DeleteCustomLogo();
            _storage.Clear();
            LogoChanged?.Invoke(this, new LogoChangedEventArgs { Source = GetLogo() });
        }
    }

    protected string GetCustomLogo()
    {
        // Returns null when no path is stored or the file is gone from disk, which lets GetLogo
        // fall back to the brand logo.
        if (_storage.Value.LogoPath != null && File.Exists(_storage.Value.LogoPath))
        {
            return _storage.Value.LogoPath;
        }
        return null;
    }

    private void SaveCustomLogo(string file)
    {
        try
        {
            if (_storage.Value.LogoPath != null)
            {
                DeleteCustomLogo();
            }

            // Each saved logo gets a new random file name in the user application folder after the
            // previous file is deleted.
            _storage.Value.LogoPath = Path.Combine(Options.StorageOptions.Value.UserApplicationFolder, Path.GetRandomFileName());
            File.Move(file, _storage.Value.LogoPath, true);
            _storage.Persist();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Saving a custom logo failed. | Error={Message}", ex.Message);
        }
    }

    private void DeleteCustomLogo()
    {
        try
        {
            // Errors are logged and swallowed so that a file which cannot be deleted does not stop
            // the refresh.
            File.Delete(_storage.Value.LogoPath);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Deleting a custom logo failed. | Error={Message}", ex.Message);
        }
    }

    protected void RaiseLogoChanged() => LogoChanged?.Invoke(this, new LogoChangedEventArgs { Source = GetLogo() });

    public string GetLogo() => GetCustomLogo() ?? GetBrandLogo();

    public Task HandleServerSynchronizationAsync(HandleServerSynchronizationParams handleServerSynchronizationParams, CancellationToken ct) => RefreshLogoAsync();
}

/// <summary>
/// Persists one LogoStorage under the "Logo" section, starting from an empty instance, so the URL
/// and path survive restarts.
/// </summary>
public class LogoScopedStorage : Sellerex.Storage.ScopedStorage<LogoStorage>
{
    public LogoScopedStorage(ILogger<LogoScopedStorage> logger, Sellerex.Storage.SecureJsonStorage storage) : base(logger, storage, "Logo", new LogoStorage()) { }
}

public class LogoStorage
{
    public string Url { get; set; }

    public string LogoPath { get; set; }
}

public class LogoChangedEventArgs : EventArgs
{
    public string Source { get; init; }
}
