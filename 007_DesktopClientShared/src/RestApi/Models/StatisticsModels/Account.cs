/*
 * Statistics record for one account, with JSON keys mapped to lowercase names and the account type
 * written as text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DesktopClient.Shared.RestApi.Models.StatisticsModels;

public record Account(
    [property: JsonProperty("reference")] string Reference,
    [property: JsonConverter(typeof(StringEnumConverter))]
    AccountType Type,
    [property: JsonProperty("group")] int? GroupId,
    [property: JsonProperty("spent")] double? Spent = null);
