/*
 * Carries the session state that UserSessionManager reports through its StateChanged event.
 */
using System;

namespace DesktopClient.Agent.Library.SessionManagment;

public class UserSessionStateChangedEventArgs: EventArgs
{
    public UserSessionStateChangedEventArgs(UserSessionState state)
    {
        State = state;
    }

    public UserSessionState State { get; }
}
