/*
 * Runs each injected IUninstallCleanup provider in turn, starting the print server connection info
 * provider before them and stopping it afterwards. All steps share one 30-second budget, and an
 * exception from any step, including cancellation, is logged rather than rethrown. A failing
 * provider therefore doesn't stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using DesktopClient.Service.Providers.ConnectionInfoProviders;

using Microsoft.Extensions.Logging;

using Sellerex;

namespace DesktopClient.Service;

internal class UinstallerCleaner
{
    /// <summary>
    /// A single deadline covers the whole run. For example, if StartAsync takes 25 seconds, the
    /// providers and StopAsync share the remaining 5, and after that every later step receives an
    /// already-cancelled token.
    /// </summary>
    private static readonly TimeSpan s_cleanupTimeout = TimeSpan.FromSeconds(30);
    private readonly IEnumerable<IUninstallCleanup> _cleanupProviders;
    private readonly ILogger _logger;
    private readonly PrintServerConnectionInfoProvider _printServerConnectionInfoProvider;

    public UinstallerCleaner(ILogger<UinstallerCleaner> logger, IEnumerable<IUninstallCleanup> cleanupProviders,
        PrintServerConnectionInfoProvider printServerConnectionInfoProvider)
    {
        _logger = logger;
        _cleanupProviders = cleanupProviders;
        _printServerConnectionInfoProvider = printServerConnectionInfoProvider;
    }

    public async Task CleanupAsync()
    {
        _logger.LogInformation("Start uinstallation cleaning process... | Providers=[{Providers}]", _cleanupProviders.Select(provider => provider.Name));
        using var timeoutCts = new CancellationTokenSource(s_cleanupTimeout);

        // StopAsync is attempted only when StartAsync completed, so a failed start is never
        // followed by a stop.
        var connectionProviderStarted = false;
        try
        {
            await _printServerConnectionInfoProvider.StartAsync(timeoutCts.Token);
            connectionProviderStarted = true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Initialization printer server connection info failed.");
        }

        // Providers run one after another in the enumeration order of the injected collection. A
        // failure or timeout in one is logged, and the loop moves on to the next.
        foreach (var cleanupProvider in _cleanupProviders)
        {
            _logger.LogInformation("Executing cleanup provider... | Name={CleanupProvider}", cleanupProvider.Name);
            try
            {
                await cleanupProvider.CleanUpAsync(timeoutCts.Token);
                _logger.LogInformation("Cleanup provided finished successfully... | Providers=[{Providers}]", cleanupProvider.Name);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Clean up failed. | Name={CleanupProvider}", cleanupProvider.Name);
            }
        }

        try
        {
            if (connectionProviderStarted)
            {
                await _printServerConnectionInfoProvider.StopAsync(timeoutCts.Token);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Deinitializing printer server connection info failed.");
        }

        _logger.LogInformation("Uinstallation cleaning process finished.");
    }
}
