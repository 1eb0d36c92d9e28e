/*
 * Declares one member that returns an IDisposable for temporarily disabling event listening.
 */
namespace DesktopClient.Agent.Library.SessionManagment;

public interface IPrinterDriverConfigUpdateListener
{
    IDisposable TemporarlyDisableListeningEvents();
}
