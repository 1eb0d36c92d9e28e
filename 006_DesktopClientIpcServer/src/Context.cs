/*
 * Ambient identity of the pipe client whose message is being handled.
 */
namespace DesktopClient.Ipc.Server;

public class Context
{
    public static Context? Current { get; set; }

    public string UserName { get; init; }
    public Guid Guid { get; init; }
}
