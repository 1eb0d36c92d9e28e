/*
 * Reports whether print server connection info is currently known to the provider, as Healthy or
 * as an Error with a translated not-yet-available message. The constructor subscribes to the
 * provider's change event, and HealthCheckInfoChanged is raised only when availability flips.
 * Check reads the provider directly instead of the cached flag.
 */
using System;
using System.Threading.Tasks;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Providers;

namespace DesktopClient.Agent.Library.Services.HealthCheck.HealthChecks;

internal class ConnectionInfoHealthCheck : IHealthCheck
{
    private readonly IPrintServerConnectionInfoProvider _printServerConnectionInfoProvider;
    /// <summary>
    /// Holds the last availability seen, so repeated null or repeated non-null notifications raise
    /// no duplicate events.
    /// </summary>
    private bool _printServerAddressAvailable;
    private readonly HealthCheckInfo _errorState;
    private readonly HealthCheckInfo _okState;

    public string Name => "PrintServerAddressAvailableHealthCheck";
    public event EventHandler<HealthStateChangedEventArgs>? HealthCheckInfoChanged;

    public ConnectionInfoHealthCheck(
        IPrintServerConnectionInfoProvider printServerConnectionInfoProvider,
        ITranslationProvider translationProvider)
    {
        _printServerConnectionInfoProvider = printServerConnectionInfoProvider;
        _printServerAddressAvailable = _printServerConnectionInfoProvider.ConnectionInfo != null;
        _printServerConnectionInfoProvider.ConnectionInfoChanged += OnConnectionInfoChanged;

        // Both results are built once and reused, so every caller and event receives the same
        // instances.
        _errorState = new HealthCheckInfo
        {
            HealthCheckState = HealthState.Error,
            TranslatedError = translationProvider.GetTranslation(
                "HealthCheck.PrintServerAddressNotAvailableYet")
        };
        _okState = new HealthCheckInfo
        {
            HealthCheckState = HealthState.Healthy
        };
    }

    private void OnConnectionInfoChanged(object? sender, ConnectionInfo? e)
    {
        // At most one branch runs per notification, because each branch needs the opposite prior
        // flag value and the notified value that matches it.
        if (_printServerAddressAvailable == true && e == null)
        {
            _printServerAddressAvailable = false;
            HealthCheckInfoChanged?.Invoke(this, new HealthStateChangedEventArgs
            {
                State = _errorState
            });
        }

        if (_printServerAddressAvailable == false && e != null)
        {
            _printServerAddressAvailable = true;
            HealthCheckInfoChanged?.Invoke(this, new HealthStateChangedEventArgs
            {
                State = _okState
            });
        }
    }

    public Task<HealthCheckInfo> Check()
    {
        return Task.FromResult(_printServerConnectionInfoProvider.ConnectionInfo != null
            ? _okState
            : _errorState);
    }
}
