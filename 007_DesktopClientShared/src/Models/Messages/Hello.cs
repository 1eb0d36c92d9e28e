/*
 * Hello message carrying a client's id, version, display name and supported commands, with its
 * OpCode fixed to Hello.
 */
using Newtonsoft.Json;

namespace DesktopClient.Shared.Models.Messages;

public class Hello : IMessage
{
    public OpCode OpCode => OpCode.Hello;

    public string? RequestId { get; set; }

    [JsonRequired]
    public required HelloData Data { get; init; }

    /// <summary>
    /// SetsRequiredMembers lets callers build a Hello through this constructor without an object
    /// initializer, because the constructor assigns the required Data.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    public Hello(HelloData helloData)
    {
        this.Data = helloData;
    }

    public class HelloData
    {
        /// <summary>
        /// Required.Always makes Newtonsoft.Json reject JSON where this key is missing or null.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public required string ClientId { get; init; }

        [JsonProperty(Required = Required.Always)]
        public required string ClientVersion { get; init; }

        [JsonProperty(Required = Required.Always)]
        public required string ClientName { get; init; }

        [JsonProperty(Required = Required.Always)]
        public required string[] SupportedCommands { get; init; }

        public object? AdditionalInfo { get; set; }

        public object? AuthToken { get; init; }
    }
}
