/*
 * Holds a locally tracked print job on top of BaseJob: its state, printer, project, rejection
 * reason, account reference, payment session and creation time, with Newtonsoft attributes
 * controlling the JSON names and which fields are required.
 */
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.RestApi.Models.Payments;
using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi.Models;

public class LocalJob : BaseJob
{
    public LocalJobState State { get; set; }

    public string PrinterName { get; set; }

    /// <summary>
    /// Printer Id. 
    /// </summary>
    [JsonProperty("printerId", Required = Required.AllowNull)]
    public int? PrinterId => Printer?.Id;

    [JsonProperty("projectId", Required = Required.AllowNull)]
    public int? ProjectId { get; set; }

    [JsonProperty("reasonForRejection", Required = Required.AllowNull)]
    public RejectReason? ReasonForRejection { get; set; }

    [JsonProperty("accountReference", Required = Required.AllowNull)]
    public string AccountReference { get; set; }

    /// <summary>
    /// Specific payment properties used to identify and retrieve the payment along the chain.
    /// </summary>
    [JsonIgnore]
    public PaymentSession PaymentSession { get; set; }

    public int? UserId { get; set; }

    [JsonIgnore]
    public Printer? Printer { get; set; }

    [JsonIgnore]
    public LocalJobSource? Source { get; set; }

    [JsonProperty("timestamp", Required = Required.Always)]
    public DateTime Created { get; set; } = DateTime.Now;
}
