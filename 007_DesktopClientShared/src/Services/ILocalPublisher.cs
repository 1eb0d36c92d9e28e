/*
 * Publishes typed messages locally, with or without a target client name.
 */
namespace DesktopClient.Shared.Services;

public interface ILocalPublisher
{
    Task Publish<T>(T message);
    Task Publish<T>(string clientName, T message);
}
