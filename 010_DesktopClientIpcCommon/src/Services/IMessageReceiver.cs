/*
 * Exposes incoming messages through the MessageReceived event.
 */
namespace DesktopClient.Ipc.Common.Services;

public interface IMessageReceiver
{
    event EventHandler<IMessage> MessageReceived;
}
