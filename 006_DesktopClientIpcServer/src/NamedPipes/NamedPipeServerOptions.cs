/*
 * Pipe name and instance limit for each listening pipe the server creates.
 */
namespace DesktopClient.Ipc.Server.NamedPipes;

public class NamedPipeServerOptions
{
    public string PipeName { get; set; }
    public int MaxConnections { get; set; } = -1;
}
