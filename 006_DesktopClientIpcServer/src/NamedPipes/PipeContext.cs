/*
 * Per-connection state kept by the server: the pipe, its user name, and an async lock serializing
 * writes.
 */
using System.IO.Pipes;
using Nito.AsyncEx;

namespace DesktopClient.Ipc.Server.NamedPipes;

internal class PipeContext
{
    public NamedPipeServerStream Pipe { get; }
    public string UserName { get; }
    public AsyncLock WriteLock { get; } = new();

    public PipeContext(NamedPipeServerStream pipe, string userName)
    {
        Pipe = pipe;
        UserName = userName;
    }
}
