/*
 * Health check outcomes: healthy, healthy with warnings, or error.
 */
namespace DesktopClient.Agent.Library.Services.HealthCheck;

public enum HealthState
{
    Healthy,
    HealthyWithWarnings,
    Error,
}
