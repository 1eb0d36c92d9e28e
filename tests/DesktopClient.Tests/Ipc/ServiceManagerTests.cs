using System.IO.Pipes;
using System.Linq.Expressions;
using System.Reflection;
using System.ComponentModel.Design;
using DesktopClient.Ipc.Common;
using DesktopClient.Ipc.Common.Helpers;
using DesktopClient.Ipc.Common.Messaging;
using DesktopClient.Ipc.Common.Services;
using DesktopClient.Ipc.Common.Streams;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;

namespace DesktopClient.Tests.Ipc;

public interface ICalculator
{
    Task<Total> SumAsync(Order order, int factor, Rounding rounding);
    Task RefreshAsync();
}

public enum Rounding { Down, Up }
public record Order(string Name, decimal[] Prices);
public record Total(string Name, decimal Sum);

public class ServiceManagerTests
{
    private class Calculator : ICalculator
    {
        public async Task<Total> SumAsync(Order order, int factor, Rounding rounding)
        {
            await Task.Yield();
            var sum = order.Prices.Sum() * factor;
            return new Total(order.Name, rounding == Rounding.Up ? Math.Ceiling(sum) : Math.Floor(sum));
        }

        public async Task RefreshAsync()
        {
            await Task.Yield();
            throw new IpcException("Server busy", 503);
        }
    }

    private class Receiver : IMessageReceiver
    {
        public event EventHandler<IMessage>? MessageReceived;
        public void Raise(IMessage message) => MessageReceived?.Invoke(this, message);
    }

    [Fact]
    public async Task Call_is_dispatched_to_the_registered_service_and_its_result_returned()
    {
        var request = CallerHelper.GetRequest(
            (Expression<Func<ICalculator, Task<Total>>>)(c => c.SumAsync(new Order("A4", new[] { 1.25m, 2.5m }), 3, Rounding.Up)),
            DispatchProxy.Create<ICalculator, CallerHelper.Proxy<Task<Total>>>(),
            typeof(ICalculator));

        Assert.Equal(new Total("A4", 12m), await CallAsync<Total>(request));
    }

    [Theory]
    [InlineData("DesktopClient.Tests.Ipc.ICalculator", nameof(ICalculator.RefreshAsync), 503, "Server busy")]
    [InlineData("DesktopClient.Tests.Ipc.ICalculator", "Missing", null, "Method doesn't exist")]
    [InlineData("System.IDisposable", nameof(ICalculator.RefreshAsync), null, "Service interface not found")]
    [InlineData("No.Such.IService", nameof(ICalculator.RefreshAsync), null, "couldn't be resolved")]
    public async Task Failed_call_reaches_the_caller_as_IpcException(string serviceType, string method, int? errorCode, string error)
    {
        var request = new CallRequest { IServiceType = serviceType, MethodName = method, Parameters = [], ParameterTypes = [], GenericArguments = [] };

        var ex = await Assert.ThrowsAsync<IpcException>(() => CallAsync<object>(request));

        Assert.Equal(errorCode, ex.ErrorCode);
        Assert.Contains(error, ex.Message);
    }

    /// <summary>
    /// The request travels over an in-memory stream pair; the manager answers on the reply pipe
    /// named in the request, read here as ServiceCaller reads it.
    /// </summary>
    private static async Task<T?> CallAsync<T>(CallRequest request)
    {
        var settings = new JsonSerializerSettings();
        var services = new ServiceContainer();
        services.AddService(typeof(ICalculator), new Calculator());
        var receiver = new Receiver();
        var pipeFactory = new NamedPipeFactory();
        using var manager = new ServiceManager(NullLogger<ServiceManager>.Instance, services, receiver, pipeFactory, settings);
        manager.Initialize();

        var replyPipeName = pipeFactory.CreatePipeName();
        await using var reply = new NamedPipeServerStream(replyPipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

        var (agentEnd, serviceEnd) = MemoryStreams.CreatePair();
        await new StringStream(agentEnd).WriteAsync(JsonConvert.SerializeObject(request, settings), new CallMetadata(replyPipeName));
        receiver.Raise((await new StringStream(serviceEnd).ReadAsync(default))!);

        await reply.WaitForConnectionAsync().WaitAsync(TimeSpan.FromSeconds(10));
        var message = (StringMessage)(await new StringStream(reply).ReadAsync(default))!;
        var response = CallResponse.FromMetadata(JsonConvert.DeserializeObject(message.Message, settings), message.Metadata);
        response.EnsureSuccessResult();

        Assert.True(DefaultValueConverter.TryConvert(response.Data, typeof(T), out var value, settings));
        return (T?)value;
    }
}
