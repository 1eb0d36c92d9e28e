/*
 * Event data carrying a combined health result, set once when the event is raised.
 */
using System;

namespace DesktopClient.Agent.Library.Services.HealthCheck;

public class HealthStateChangedEventArgs : EventArgs
{
    public HealthCheckInfo State { get; init; }
}
