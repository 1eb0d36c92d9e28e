/*
 * Holds one health-check result and compares results by value, so the health service can tell
 * whether a new combined result differs from the last one. IsHealthy is true for every state
 * except Error, so HealthyWithWarnings counts as healthy.
 */
using System;
using System.Collections.Generic;

namespace DesktopClient.Agent.Library.Services.HealthCheck;

public sealed class HealthCheckInfo : IEquatable<HealthCheckInfo>
{
    public HealthState HealthCheckState { get; set; }

    public bool IsHealthy => HealthCheckState != HealthState.Error;

    public string TranslatedError { get; set; }

    public override bool Equals(object obj) => Equals(obj as HealthCheckInfo);

    public bool Equals(HealthCheckInfo other)
    {
        return other is not null
            && HealthCheckState == other.HealthCheckState
            && IsHealthy == other.IsHealthy
            && TranslatedError == other.TranslatedError;
    }

    public override int GetHashCode() => HashCode.Combine(HealthCheckState, IsHealthy, TranslatedError);

    /// <summary>
    /// EqualityComparer.Default treats two nulls as equal and never calls Equals on a null left
    /// operand.
    /// </summary>
    public static bool operator ==(HealthCheckInfo left, HealthCheckInfo right) => EqualityComparer<HealthCheckInfo>.Default.Equals(left, right);

    public static bool operator !=(HealthCheckInfo left, HealthCheckInfo right) => !(left == right);
}
