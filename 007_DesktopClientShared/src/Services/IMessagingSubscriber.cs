/*
 * Registers a typed handler for messages described by a Subscribe request.
 */
using DesktopClient.Shared.Models.Messages;

namespace DesktopClient.Shared.Services;

public interface IMessagingSubscriber
{
    IDisposable Subscribe<T>(Subscribe eventData, Action<T> handler);
}
