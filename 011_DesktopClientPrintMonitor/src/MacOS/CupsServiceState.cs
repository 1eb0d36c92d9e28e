/*
 * Two-valued state that tells whether the CUPS service is running or stopped.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Runtime.Versioning;
using System.ServiceProcess;

namespace DesktopClient.PrintMonitor.MacOS;

public enum CupsServiceState
{
    Running,
    Stopped
}
