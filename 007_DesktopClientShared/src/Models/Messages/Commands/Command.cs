using DesktopClient.Service.JobProcessor.Models;
using Newtonsoft.Json;

namespace DesktopClient.Shared.Models.Messages.Commands;

/// <summary>
/// Command envelope data. Params may be null, and all other members are required when
/// deserializing.
/// </summary>
public struct CommandData
{
    [JsonProperty(Required = Required.Always)]
    public string Type { get; init; }
    [JsonProperty(Required = Required.AllowNull)]
    public object Params { get; init; }
    [JsonProperty(Required = Required.Always)]
    public object ClientId { get; init; }
    [JsonProperty(Required = Required.Always)]
    public int KeepAliveTimeout { get; init; }
    [JsonRequired]
    public int ExecutionTimeout { get; init; }
}

public class Command : IMessage
{
    public OpCode OpCode => OpCode.Cmd;

    public string RequestId { get; set; }

    public CommandData Data { get; set; }
}
