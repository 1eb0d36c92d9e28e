/*
 * Options naming the pipe the client connects to, with a default when unset.
 */
namespace DesktopClient.Ipc.Client.NamedPipes;

public class NamedPipeClientOptions
{
    public string PipeName { get; set; } = "MDC";
}
