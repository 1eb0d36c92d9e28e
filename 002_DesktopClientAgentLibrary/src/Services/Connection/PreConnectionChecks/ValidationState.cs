/*
 * Check outcomes; Passed is the default value zero, Failed the strictest.
 */
namespace DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks;

public enum ValidationState
{
    Passed,
    PassedWithWarnings,
    Failed
}
