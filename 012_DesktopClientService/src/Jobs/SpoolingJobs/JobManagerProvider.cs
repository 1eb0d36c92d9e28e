/*
 * Holds the JobManager for the configured spooling mode, resolved by mode from an Autofac index,
 * and forwards start, stop and job receipt to whichever manager is current. When the options
 * change to a different mode, a background task stops the old manager, swaps in the new one under
 * a lock and starts it. A semaphore lets only one switch run at a time.
 */
using Autofac.Features.Indexed;
using DesktopClient.Service.JobProcessor;
using DesktopClient.Shared.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Threading;
using Sellerex.Async;

namespace DesktopClient.Service.Jobs.SpoolingJobs;

internal sealed class JobManagerProvider : IDisposable, IStartableService, IJobReceiver {
    private readonly IIndex<JobSpoolingMode, JobManager> _jobManagerFactory;
    private readonly ILogger _logger;
    private readonly object _lock = new();

    private readonly SemaphoreSlim _semaphore = new(1);
    private JobSpoolingMode _mode;
    private readonly IDisposable? _optionsChanged;
    private JobManager _jobManager;

    public JobManager JobManager {
        get {
            lock (_lock) {
                return _jobManager;
            }
        }
    }

    public JobManagerProvider(ILogger<JobManagerProvider> logger,
                              IOptionsMonitor<SpoolingJobsOptions> options,
                              IIndex<JobSpoolingMode, JobManager> jobManagerFactory) {
        _jobManagerFactory = jobManagerFactory;
        _logger = logger;
        _mode = options.CurrentValue.Mode;
        _optionsChanged = options.OnChange(e => OnOptionsChanged(e));
        _jobManager = _jobManagerFactory[_mode];
    }

    private void OnOptionsChanged(SpoolingJobsOptions options) {
        // The semaphore is taken synchronously in the change callback. It is released at once when
        // the mode is unchanged, or else in the background task's finally block, so a second
        // change waits until the previous switch has finished.
        _semaphore.Wait();

        if (options.Mode == _mode) {
            _semaphore.Release();
            return;
        }

        Task.Run(async () => {
            try {
                _logger.LogInformation("Job Spooling mode changed. Recreating job manager... " +
                                       "| Mode={Mode}", options.Mode);
                await _jobManager.StopAsync(CancellationToken.None).ConfigureAwait(false);
                // The swap is taken under _lock, so callers never read a null manager.
                var newManager = _jobManagerFactory[options.Mode];
                lock (_lock) {
                    _jobManager = newManager;
                }
                await newManager.StartAsync(CancellationToken.None).ConfigureAwait(false);
                // _mode is updated only after the new manager has started. If stopping or starting
                // throws, the error is logged and _mode keeps its old value.
                _mode = options.Mode;
            } catch (Exception ex) {
                _logger.LogError(ex, "Failed to recreate job manager | Mode={Mode}", options.Mode);
            } finally {
                _semaphore.Release();
            }
        }).ConfigureAwait(false);
    }

    public void Dispose() {
        // Only the options change listener is unregistered here; the managers are not stopped.
        _optionsChanged?.Dispose();
    }

    public Task StartAsync(CancellationToken ct) {
        return JobManager.StartAsync(ct);
    }

    public Task StopAsync(CancellationToken ct) {
        return JobManager.StopAsync(ct);
    }

    public ReceiveJobResponse ReceiveJob(ReceiveJobParams createJobParams) 
        => JobManager.ReceiveJob(createJobParams);
}
