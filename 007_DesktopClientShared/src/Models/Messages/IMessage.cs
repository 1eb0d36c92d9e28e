using Newtonsoft.Json;

namespace DesktopClient.Shared.Models.Messages;

/// <summary>
/// A frame of the messaging protocol; OpCodeConvertor picks the class by "opcode".
/// </summary>
public interface IMessage
{
    [JsonProperty("opcode")]
    OpCode OpCode { get; }

    string? RequestId { get; set; }
}
