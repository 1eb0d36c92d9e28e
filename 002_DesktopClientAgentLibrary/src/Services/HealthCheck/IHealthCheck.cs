/*
 * A named health check that runs on demand and raises an event when its health state changes.
 */
namespace DesktopClient.Agent.Library.Services.HealthCheck;

public interface IHealthCheck
{
    string Name { get; }

    event EventHandler<HealthStateChangedEventArgs> HealthCheckInfoChanged;

    Task<HealthCheckInfo> Check();
}
