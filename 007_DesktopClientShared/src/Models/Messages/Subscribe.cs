using System.Collections.Generic;
using DesktopClient.Shared.Models.Messages.Filters;
using Newtonsoft.Json;

namespace DesktopClient.Shared.Models.Messages;

/// <summary>
/// Base for every topic subscription. The constructor writes the topic into Data, so Data must
/// already hold an instance when it runs.
/// </summary>
public class Subscribe : IMessage
{
    public OpCode OpCode => OpCode.Subscribe;

    public string RequestId { get; set; }

    [JsonProperty(Required = Required.Always)]
    public virtual SubscribeData Data { get; init; } = new();

    public Subscribe(string topicName)
    {
        Data.Topic = topicName;
    }
}

public class SubscribeData
{
    public string AuthToken { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string Topic { get; set; }

    /// <summary>
    /// Serialized as "filter". An empty list means no filtering. Required.AllowNull keeps the key
    /// present even when it is null.
    /// </summary>
    [JsonProperty("filter", Required = Required.AllowNull)]
    public List<IFilter> Filters { get; set; } = new();
}

public class Unsubscribe : IMessage
{
    public OpCode OpCode => OpCode.Unsubscribe;

    public string RequestId { get; set; }

    public object Data { get; init; }

    /// <summary>
    /// The payload is wrapped in a private type so the serialized data carries only the "id" field.
    /// </summary>
    public Unsubscribe(int subscriptionId)
    {
        Data = new UnsubscribeData
        {
            Id = subscriptionId
        };
    }

    private sealed class UnsubscribeData
    {
        [JsonProperty("id", Required = Required.Always)]
        public int Id { get; init; }
    }
}
