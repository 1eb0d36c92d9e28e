/*
 * Thrown by ServiceCaller when no connected client is registered under the requested name.
 */
namespace DesktopClient.Ipc.Server.Services;

public class ClientNotFoundException : Exception
{
    public string ClientName { get; }

    public ClientNotFoundException(string clientName) : base($"Agent {clientName} not found.")
    {
        ClientName = clientName;
    }
}
