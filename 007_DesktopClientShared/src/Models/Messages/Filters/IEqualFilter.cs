using Newtonsoft.Json;

namespace DesktopClient.Shared.Models.Messages.Filters;

/// <summary>
/// Same shape as EqualFilter but with operation "iequals". The typed constructor accepts only
/// string values.
/// </summary>
public class IEqualFilter : IFilter
{
    public string Operation => "iequals";

    [JsonProperty("param", Required = Required.Always)]
    public string ParameterName { get; set; }
    
    [JsonProperty("value", Required = Required.Always)]
    public object ExpectedValue { get; set; }

    /// <summary>
    /// Parameterless constructor used for deserialization.
    /// </summary>
    public IEqualFilter()
    {
    }

    /// <summary>
    /// Equal filter.
    /// </summary>
    /// <param name="parameterName">Data message parameter name.</param>
    /// <param name="expectedValue">Expected parameter value.</param>
    public IEqualFilter(string parameterName, string expectedValue)
    {
        ParameterName = parameterName;
        ExpectedValue = expectedValue;
    }
}
