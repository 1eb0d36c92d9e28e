/*
 * Raised when the other side of a call goes away. It can carry the client's GUID and name, but
 * only the two-argument constructor sets a message.
 */
namespace DesktopClient.Ipc.Common.Services;

public class ClientDisconnectedException : Exception
{
    public string ClientName { get; }
    public Guid Guid { get; }

    public ClientDisconnectedException(Guid guid, string clientName) : base($"Agent {clientName} not found.")
    {
        ClientName = clientName;
        Guid = guid;
    }

    public ClientDisconnectedException(Guid guid)
    {
        Guid = guid;
    }

    public ClientDisconnectedException()
    {
    }
}
