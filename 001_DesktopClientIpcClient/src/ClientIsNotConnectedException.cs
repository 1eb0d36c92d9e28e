/*
 * Thrown when something tries to send or call while the pipe client has no connection.
 */
using System;

namespace DesktopClient.Ipc.Client;

public class ClientIsNotConnectedException : InvalidOperationException
{
    public ClientIsNotConnectedException() : base("Client is not connected to the service") { }
}
