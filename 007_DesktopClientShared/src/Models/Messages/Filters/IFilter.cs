using Newtonsoft.Json;

namespace DesktopClient.Shared.Models.Messages.Filters;

/// <summary>
/// A subscription filter; FilterConvertor picks the class by "op".
/// </summary>
public interface IFilter
{
    [JsonProperty("op")]
    string Operation { get; }
}
