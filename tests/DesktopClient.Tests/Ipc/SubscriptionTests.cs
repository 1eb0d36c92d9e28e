using Autofac;
using DesktopClient.Ipc.Client;
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Ipc.Common.Services;
using DesktopClient.Ipc.Server;
using DesktopClient.Ipc.Server.NamedPipes;
using DesktopClient.Shared.Models.Messages;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;

namespace DesktopClient.Tests.Ipc;

public record Tick(int N);
public record Marker;

public class SubscriptionTests
{
    [Fact]
    public async Task Subscription_receives_publishes_in_order_until_unsubscribed()
    {
        var (service, servicePipe, agent, agentPipe) = await ConnectAsync(_ => { });
        await using var _ = service;
        await using var __ = agent;
        var events = agent.Resolve<ILocalSubscriberProxy>();
        var ticks = new List<int>();
        var threeTicks = new TaskCompletionSource();
        var marker = new TaskCompletionSource();
        var tickSubscription = events.Subscribe<Tick>(t =>
        {
            ticks.Add(t.N);
            if (ticks.Count == 3) threeTicks.SetResult();
            // A handler that fails on one event still gets the next ones.
            if (t.N == 1) throw new InvalidOperationException();
        });
        using var markerSubscription = events.Subscribe<Marker>(_ => marker.SetResult());
        await servicePipe.WaitHandledAsync(2);

        var publisher = service.Resolve<ILocalPublisher>();
        for (var i = 1; i <= 3; i++) await publisher.Publish(new Tick(i));
        await threeTicks.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal([1, 2, 3], ticks);

        tickSubscription.Dispose();
        await servicePipe.WaitHandledAsync(1);
        await publisher.Publish(new Tick(4));
        await publisher.Publish(new Marker());
        await marker.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal([1, 2, 3], ticks);
        Assert.Equal(4, agentPipe.PublishesReceived);
    }

    [Fact]
    public async Task Topic_subscription_is_relayed_through_the_service_messaging_client()
    {
        var printServer = new TopicClient();
        var (service, servicePipe, agent, _) = await ConnectAsync(b => b.RegisterInstance(printServer).As<ITopicClient>());
        await using var _ = service;
        await using var __ = agent;
        var received = new TaskCompletionSource<Tick>();

        using var subscription = agent.Resolve<IServerMessagesProxy<ITopicClient>>()
            .Subscribe(new Subscribe("jobList.change"), (Tick t) => received.SetResult(t));
        await servicePipe.WaitHandledAsync(1);
        ((Action<Tick>)printServer.Handlers["jobList.change"])(new Tick(7));

        Assert.Equal(new Tick(7), await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    public interface ITopicClient : IMessagingSubscriber;

    /// <summary>
    /// In place of the service's print-server messaging client: keeps each topic's handler.
    /// </summary>
    private class TopicClient : ITopicClient
    {
        public Dictionary<string, Delegate> Handlers { get; } = [];

        public IDisposable Subscribe<T>(Subscribe eventData, Action<T> handler)
        {
            Handlers[eventData.Data.Topic] = handler;
            return DesktopClient.Ipc.Common.Messaging.Subscription.Create(handler, eventData.Data.Topic);
        }
    }

    private static async Task<(IContainer, MemoryServicePipe, IContainer, MemoryAgentPipe)> ConnectAsync(Action<ContainerBuilder> registerServices)
    {
        var (agentEnd, serviceEnd) = MemoryStreams.CreatePair();
        var servicePipe = new MemoryServicePipe(serviceEnd);
        var agentPipe = new MemoryAgentPipe(agentEnd);
        var service = Build(new IpcServerModule(), b =>
        {
            b.RegisterInstance(servicePipe).As<IServer>().As<IMessageReceiver>();
            registerServices(b);
        });
        var agent = Build(new IpcClientModule(), b => b.RegisterInstance(agentPipe).As<DesktopClient.Ipc.Client.IClient>().As<IMessageReceiver>());
        await service.Resolve<IpcServer>().StartAsync(default);
        agent.Resolve<IpcClient>().Start();
        return (service, servicePipe, agent, agentPipe);
    }

    private static IContainer Build(Autofac.Module module, Action<ContainerBuilder> register)
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule(module);
        builder.RegisterInstance(new JsonSerializerSettings());
        builder.RegisterGeneric(typeof(NullLogger<>)).As(typeof(ILogger<>));
        builder.Register(c => (IServiceProvider)c.Resolve<ILifetimeScope>());
        register(builder);
        return builder.Build();
    }
}
