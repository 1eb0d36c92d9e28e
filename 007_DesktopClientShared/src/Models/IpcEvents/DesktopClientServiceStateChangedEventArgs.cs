using System;
using DesktopClient.Shared.RestApi.Models.ServerConfig;

namespace DesktopClient.Shared.Models.IpcEvents;

/// <summary>
/// Event args carrying the hosted service's new state.
/// </summary>
public class DesktopClientServiceStateChangedEventArgs : EventArgs
{
    public HostedServiceState HostedServiceState { get; init; }
}
