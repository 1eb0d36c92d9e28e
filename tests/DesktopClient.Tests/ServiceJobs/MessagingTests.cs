using Autofac;
using Microsoft.Extensions.DependencyInjection;
using DesktopClient.Service.Configuration;
using DesktopClient.Service.Messaging.Client;
using DesktopClient.Shared.Models.Messages.Topics;
using DesktopClient.Shared.Providers;
using CommandResult = DesktopClient.Shared.Models.Messages.Commands.CommandResult;
using DesktopClient.Shared.Services;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Tests.ServiceJobs;

/// <summary>
/// The service's WebSocket client connects to the print server, says Hello and receives the
/// messages of the topics it subscribed.
/// </summary>
public class MessagingTests
{
    [Fact]
    public async Task ClientSaysHelloAndReceivesTopicMessages()
    {
        await using var service = await ServiceFixture.StartAsync(services => services.AddClientConfiguration());
        await service.StartServicesAsync([.. StandInControl.Connecting, typeof(WebSocketClientsManager), typeof(CommandClient)]);
        var serverConfig = service.Container.Resolve<ServerConfigurationProvider>().ServerConfig;
        var received = new TaskCompletionSource<SettingsChanged>(TaskCreationOptions.RunContinuationsAsynchronously);
        using var subscription = service.Container.Resolve<IPrintServerMessagingClient>().Subscribe<SettingsChanged>(new SettingsChangedTopic(), received.SetResult);

        JArray clients = [];
        await ServiceFixture.WaitUntilAsync(() => (clients = (JArray)service.Server.ControlAsync("clients").GetAwaiter().GetResult()).Any(c => c["hello"] is JObject && c["subscriptions"]!.Any(s => (string?)s["topic"] == "settings.change")));
        var client = clients.Single();
        Assert.Equal(service.Container.Resolve<IHostnameProvider>().Hostname(), (string?)client["hello"]?["clientId"]);
        Assert.Contains("settings.change", client["subscriptions"]!.Select(s => (string?)s["topic"]));
        await serverConfig;

        var delivered = await service.Server.ControlAsync("publish", new JObject { ["topic"] = "settings.change", ["params"] = new JObject { ["properties"] = new JObject { ["setup.currency"] = "CZK", ["setup.receiveViaLPR.port"] = "1515" } } });
        Assert.Equal(1, (int)delivered["delivered"]!);
        Assert.Equal("CZK", (await received.Task.WaitAsync(TimeSpan.FromSeconds(10))).Properties["setup.currency"]);
        // The cached server configuration takes the change.
        await ServiceFixture.WaitUntilAsync(() => serverConfig.Task.Result is { Locale.Currency: "CZK", Network.LprPort: 1515 });
    }

    [Fact]
    public async Task UnknownCommandIsAnsweredWithErrorAndDoesNotHoldUpTheStop()
    {
        await using var service = await ServiceFixture.StartAsync(services => services.AddClientConfiguration());
        await service.StartServicesAsync([.. StandInControl.Connecting, typeof(WebSocketClientsManager), typeof(CommandClient)]);
        await ServiceFixture.WaitUntilAsync(() => service.Server.ControlAsync("clients").GetAwaiter().GetResult().Any(c => c["hello"] is JObject));

        var command = await service.Server.ControlAsync("command", new JObject { ["type"] = "NoSuchCommand", ["params"] = new JObject() });

        Assert.Equal(CommandResult.Error, Enum.Parse<CommandResult>((string)command["response"]!["data"]!["commandResult"]!));
        await service.Container.Resolve<CommandClient>().StopAsync(default).WaitAsync(TimeSpan.FromSeconds(5));
    }
}
