using Newtonsoft.Json;

namespace DesktopClient.Shared.Models.Messages.Filters;

/// <summary>
/// Serialized as param, value and operation "=". Both param and value are required, so a null value
/// fails serialization.
/// </summary>
public class EqualFilter : IFilter
{
    public string Operation => "=";

    [JsonProperty("param", Required = Required.Always)]
    public string ParameterName { get; set; }

    [JsonProperty("value", Required = Required.Always)]
    public object ExpectedValue { get; set; }

    /// <summary>
    /// Parameterless constructor used for deserialization.
    /// </summary>
    public EqualFilter()
    {
    }

    /// <summary>
    /// Equal filter.
    /// </summary>
    /// <param name="parameterName">Data message parameter name.</param>
    /// <param name="expectedValue">Expected parameter value.</param>
    public EqualFilter(string parameterName, object expectedValue)
    {
        ParameterName = parameterName;
        ExpectedValue = expectedValue;
    }
}
