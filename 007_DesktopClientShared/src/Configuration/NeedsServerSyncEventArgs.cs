/*
 * Event data asking for a server sync, with a flag for whether it must happen immediately; the
 * flag is false by default.
 */
using System;

namespace DesktopClient.Shared.Configuration;

public class NeedsServerSyncEventArgs: EventArgs
{
    public NeedsServerSyncEventArgs(bool immediateSync = false)
    {
        ImmediateSync = immediateSync;
    }
    public bool ImmediateSync { get; }
}
