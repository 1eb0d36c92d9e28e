using Newtonsoft.Json;

namespace DesktopClient.Shared.Models.Messages;

/// <summary>
/// {
///  "opCode": "Result",
///  "requestId": "12",
///  "data": {
///    "code": "",
///    "msg": "",
///    "data": {
///      "prop1": "value"
///    }
///  }
///}
/// </summary>
public class Result<T> : IMessage
{
    public OpCode OpCode => OpCode.Result;

    public string? RequestId { get; set; }

    public virtual T? Data { get; init; } = default;
}

public class ResultData
{
    public int Code { get; init; }

    /// <summary>
    /// The JSON name stays msg, as in the example above, even if this property is renamed.
    /// </summary>
    [JsonProperty("msg")]
    public string? Message { get; init; }

}
