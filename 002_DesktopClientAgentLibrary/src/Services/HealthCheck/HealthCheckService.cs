/*
 * Combines the registered health checks into one HealthCheckInfo. The first check that returns
 * Error decides the result, and otherwise a plain Healthy result is built. The last published
 * result is cached, every check is run again whenever any check reports a change, and
 * HealthStateChanged is raised only when the new result differs by value. One single-slot
 * semaphore serializes initialization, change handling and on-demand checks. InitializeAsync
 * subscribes to the checks' change events and raises HealthStateChanged once with the initial
 * result.
 */
using DesktopClient.Ipc.Client;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.Services.HealthCheck;

public class HealthCheckService(ILogger<HealthCheckService> logger, IEnumerable<IHealthCheck> healthChecks)
{
    private readonly ILogger _logger = logger;
    private readonly IEnumerable<IHealthCheck> _healthChecks = healthChecks;
    /// <summary>
    /// Last published result, null until InitializeAsync has run.
    /// </summary>
    private HealthCheckInfo _healthCheckInfo;
    private readonly AsyncSemaphore _semaphore = new(1);

    public event EventHandler<HealthStateChangedEventArgs> HealthStateChanged;

    public async Task InitializeAsync()
    {
        using (await _semaphore.LockAsync())
        {
            _healthCheckInfo = await CheckHealthyStateInternal();
            foreach (var healthCheck in _healthChecks)
            {
                healthCheck.HealthCheckInfoChanged += OnHealthCheckInfoChanged;
            }

            // Raised unconditionally, so subscribers always receive an initial state.
            HealthStateChanged?.Invoke(this, new HealthStateChangedEventArgs
            {
                State = _healthCheckInfo
            });
        }
    }

    /// <summary>
    /// The event argument is ignored, and all checks run again under the lock.
    /// </summary>
    private async void OnHealthCheckInfoChanged(object sender, HealthStateChangedEventArgs e)
    {
        using (await _semaphore.LockAsync())
        {
            var healthInfo = await CheckHealthyStateInternal();
            // Value comparison, so a repeated Error with the same state and text raises nothing.
            if (healthInfo != _healthCheckInfo)
            {
                _healthCheckInfo = healthInfo;
                HealthStateChanged?.Invoke(this, new HealthStateChangedEventArgs
                {
                    State = healthInfo
                });
            }
        }
    }

    /// <summary>
    /// Locked entry point. CheckHealthyStateInternal is also public but takes no lock.
    /// </summary>
    public async Task<HealthCheckInfo> CheckHealthyState()
    {
        using (await _semaphore.LockAsync())
        {
            return await CheckHealthyStateInternal();
        }
    }

    /// <summary>
    /// A check that throws is logged and skipped, which counts as passing. Warnings are logged, but
    /// the combined result drops them. For example, Healthy, HealthyWithWarnings and Healthy
    /// produce a new Healthy result with no error text.
    /// </summary>
    public async Task<HealthCheckInfo> CheckHealthyStateInternal()
    {
        foreach (var healthCheck in _healthChecks)
        {
            try
            {
                var healthCheckInfo = await healthCheck.Check();
                switch (healthCheckInfo.HealthCheckState)
                {
                    case HealthState.Healthy:
                        continue;
                    case HealthState.HealthyWithWarnings:
                        _logger.LogWarning("Health check passed with a warning | Name={Name}", healthCheck.Name);
                        continue;
                    case HealthState.Error:
                        _logger.LogError("Health check failed | Name={Name}", healthCheck.Name);
                        // Returns the failing check's own object, so its TranslatedError reaches
                        // subscribers.
                        return healthCheckInfo;
                }
            }
            catch (ClientIsNotConnectedException ex)
            {
                _logger.LogError("Checking health check failed | Name={Name} | Error={Message}", healthCheck.Name, ex.Message);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Checking health check failed | Name={Name} | Error={Message}", healthCheck.Name, ex.Message);
            }
        }

        return new HealthCheckInfo()
        {
            HealthCheckState = HealthState.Healthy
        };
    }
}
