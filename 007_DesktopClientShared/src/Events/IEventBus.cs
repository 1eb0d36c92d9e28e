namespace DesktopClient.Shared.Events;

public interface IEventBus
{
    void Publish<TEventData>(TEventData e);

    IDisposable Subscribe<TEventData>(Action<TEventData> action);
}
