/*
 * Event data carrying whether user interaction is active.
 */
using System;

namespace DesktopClient.Agent.Library.Providers;

public class UserInteractionActiveChangedEventArgs : EventArgs
{
    public bool Active { get; init; }
}
