namespace DesktopClient.Shared.Models;

public enum JobSpoolingMode
{
    SendAfterSpooling,
    StopBeforeSpooling
}
