using DesktopClient.Service.JobProcessor.Models;

namespace DesktopClient.Shared.RestApi.Models.Jobs;

/// <summary>
/// A job held on the server for the user. PriceRange and JobInfo are filled on the client.
/// </summary>
public class Job
{
    public int Id { get; set; }
    public int QueueId { get; set; }
    public string Name { get; set; }
    public string? PaymentAccount { get; set; }
    public Project? Project { get; set; }
    public int? PageCount { get; set; }
    public int? ColorCount { get; set; }
    public int? MonoCount { get; set; }
    public int Copies { get; set; }
    public bool? Duplex { get; set; }
    public bool Color { get; set; }
    public Paper Paper { get; set; }
    public PriceRange? PriceRange { get; set; }
    public JobInfo? JobInfo { get; set; }
}

public class PriceRange
{
    public double Min { get; set; }
    public double Max { get; set; }
}

public class JobsCollection
{
    public List<Job> Jobs { get; set; } = [];
    public int Count { get; set; }
}
