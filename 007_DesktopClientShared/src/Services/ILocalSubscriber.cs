/*
 * Registers a typed message handler and returns an IDisposable subscription handle.
 */
namespace DesktopClient.Shared.Services;

public interface ILocalSubscriber
{
    IDisposable Subscribe<T>(Action<T> handler);
}
