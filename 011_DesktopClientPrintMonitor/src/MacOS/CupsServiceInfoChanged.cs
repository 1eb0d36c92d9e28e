/*
 * Immutable value describing a CUPS service change: its new state, the process id if one is known,
 * and whether that id changed.
 */
namespace DesktopClient.PrintMonitor.MacOS;

public struct CupsServiceInfoChanged
{
    public CupsServiceInfoChanged(
        CupsServiceState serviceState,
        int? pid,
        bool pidChanged)
    {
        ServiceState = serviceState;
        Pid = pid;
        PidChanged = pidChanged;
    }

    public CupsServiceState ServiceState { get; }
    public int? Pid { get; }
    public bool PidChanged { get; }
}
