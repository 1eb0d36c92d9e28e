/*
 * Sends a message string with its metadata dictionary and signals when the connection drops.
 */
namespace DesktopClient.Ipc.Common.Services
{
    public interface IIpcSender
    {
        event EventHandler Disconnected;

        Task SendAsync(string message, Dictionary<string, object> metadata, CancellationToken cancellationToken = default);
    }
}
