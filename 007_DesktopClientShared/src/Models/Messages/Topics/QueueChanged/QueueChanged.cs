using System.Collections.Generic;

using DesktopClient.Shared.RestApi.Models;

namespace DesktopClient.Shared.Models.Messages.Topics.QueueChanged;

public  class QueueChanged
{
    public string EventType { get; init; }
    public int Id { get; init; }
    public QueueType? Type { get; init; }
    public QueueState? State { get; init; }
    public string Name { get; init; }
    public Client Client { get ; init; }
    public IEnumerable<Driver> Drivers { get; set; }
    /// <summary>
    /// EventType is compared case-sensitively. Any other value, or null, makes all three checks
    /// false.
    /// </summary>
    public bool Created()
    {
        return EventType == "created";
    }
    public bool Updated()
    {
        return EventType == "updated";
    }
    public bool Removed()
    {
        return EventType == "removed";
    }

}
