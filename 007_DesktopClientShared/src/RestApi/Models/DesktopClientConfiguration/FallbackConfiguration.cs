using DesktopClient.Service.JobProcessor.Models;
using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi.Models.DesktopClientConfiguration;

/// <summary>
/// Fallback settings of a printer: its device spool queues and the data to inject into jobs.
/// </summary>
public record FallbackConfiguration
{
    public DeviceSpool[]? DeviceSpool { get; set; }

    public DataToInject? DataToInject { get; set; }

    /// <summary>
    /// A printer supports pull printing when it has a pull-print device spool queue.
    /// </summary>
    [JsonIgnore]
    public bool PullPrintSupport => DeviceSpool?.Any(deviceSpool => deviceSpool.QueueType == QueueType.PullPrint) ?? false;
}

public record DeviceSpool
{
    public QueueType QueueType { get; set; }
    public PrintingProtocol Protocol { get; set; }
    public int Port { get; set; }
    public string QueueName { get; set; }
}

/// <summary>
/// IPP attributes and PJL commands added to a fallback job; string values may hold placeholders
/// such as %username%.
/// </summary>
public class DataToInject
{
    public object[] IppAttributes { get; set; }
    public object[] PjlCmds { get; set; }
}

/// <summary>
/// PJL action of the job processor that inserts the given commands into the job.
/// </summary>
public class PjlActionInsert
{
    [JsonProperty("action")]
    public string Action { get; init; } = "insert";

    [JsonProperty("commands")]
    public string[] Commands { get; init; } = [];

    public static object Create(IEnumerable<string> commands)
    {
        return new PjlActionInsert { Commands = commands.ToArray() };
    }
}
