/*
 * One call whose returned IDisposable scopes a temporary pause of listening events.
 */
using System;

namespace DesktopClient.Agent.Library.SessionManagment.Private;

public interface IPrinterDriverConfigUpdateListener
{
    IDisposable TemporarlyDisableListeningEvents();
}
