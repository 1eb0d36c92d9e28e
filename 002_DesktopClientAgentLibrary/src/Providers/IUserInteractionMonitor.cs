/*
 * Reports whether user interaction is active and raises an event when that changes.
 */
using System;

namespace DesktopClient.Agent.Library.Providers;
public interface IUserInteractionMonitor
{
    bool UserInteractionActive { get; }
    event EventHandler<UserInteractionActiveChangedEventArgs> UserInteractionChanged;
}
