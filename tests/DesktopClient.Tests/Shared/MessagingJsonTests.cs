using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Convertors;
using DesktopClient.Shared.Models.Messages;
using DesktopClient.Shared.Models.Messages.Commands;
using DesktopClient.Shared.Models.Messages.Filters;
using DesktopClient.Shared.Models.Messages.Topics.JobStateChanged;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace DesktopClient.Tests.Shared;

public class MessagingJsonTests
{
    private static readonly Newtonsoft.Json.JsonSerializerSettings Settings = new DesktopClient.Shared.Configuration.JsonSerializerSettings(
        new JsonSettings(new CamelCasePropertyNamesContractResolver(), [new OpCodeConvertor(), new FilterConvertor()]));

    public static TheoryData<IMessage, OpCode> Messages()
    {
        var hello = new Hello.HelloData { ClientId = "pc-1", ClientVersion = "1.2.3", ClientName = "mdc", SupportedCommands = [WellKnownCommands.ReleaseClientSpoolingJob] };
        return new TheoryData<IMessage, OpCode>
        {
            { new Hello(hello), OpCode.Hello },
            { new JobStateChangedTopic(jobId: 12, computer: "pc-1") { RequestId = "3" }, OpCode.Subscribe },
            { new Message { Data = new MessageData { Id = 1, Topic = "job.stateChange", SubscriptionId = 4, Params = new { jobId = 12 } }, SubscriptionId = 4 }, OpCode.Message },
            { new Command { RequestId = "7", Data = new CommandData { Type = WellKnownCommands.ReleaseClientSpoolingJob, ClientId = "pc-1", KeepAliveTimeout = 30, ExecutionTimeout = 60 } }, OpCode.Cmd },
            { new CommandResponse("7", CommandResult.ErrorRetry, "busy"), OpCode.Result },
            { new Error { RequestId = "3", Data = new ResultData { Code = 2, Message = "unknown topic" } }, OpCode.Error },
        };
    }

    [Theory]
    [MemberData(nameof(Messages))]
    public void Message_RoundTripsThroughIMessage_ByItsNumericOpcode(IMessage message, OpCode opCode)
    {
        var json = JsonConvert.SerializeObject(message, Settings);
        Assert.Equal((int)opCode, (int)JObject.Parse(json)["opcode"]!);

        var read = JsonConvert.DeserializeObject<IMessage>(json, Settings)!;

        Assert.Equal(opCode, read.OpCode);
        Assert.Equal(message.RequestId, read.RequestId);
        Assert.True(JToken.DeepEquals(JObject.Parse(json), JObject.Parse(JsonConvert.SerializeObject(read, Settings))), json);
        if (read is Subscribe subscribe)
        {
            Assert.Collection(subscribe.Data.Filters,
                filter => Assert.Equal("= jobId", $"{filter.Operation} {((EqualFilter)filter).ParameterName}"),
                filter => Assert.Equal("iequals pc-1", $"{filter.Operation} {((IEqualFilter)filter).ExpectedValue}"));
        }
    }

    [Theory]
    [InlineData("""{"opcode":99}""")]
    [InlineData("""{"opcode":2,"data":{"topic":"t","filter":[{"op":"<","param":"a","value":1}]}}""")]
    public void UnknownOpcodeOrFilterOperation_IsRejected(string json)
    {
        Assert.ThrowsAny<Exception>(() => JsonConvert.DeserializeObject<IMessage>(json, Settings));
    }
}
