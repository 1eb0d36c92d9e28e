/*
 * Describes a queue with its type, state, client interaction flags, drivers, optional printer id
 * and protocol settings.
 */
namespace DesktopClient.Shared.RestApi.Models;

using System.Collections.Generic;

public class Queue
{
    public int Id { get; set; }
    public QueueType Type { get; set; }
    public QueueState State { get; set; }
    public string Name { get; set; }
    public Client Client { get; set; }
    public IEnumerable<Driver> Drivers { get; set; }
    public int? PrinterId { get; set; }
    public ProtocolsOptions ProtocolsOptions { get; set; }

    public bool IsOnline => this.State == QueueState.Online;

    /// <summary>
    /// Only Direct queues with a PrinterId qualify; a null PrinterId or any other type yields
    /// false.
    /// </summary>
    public bool IsDirectAndHasPrinterAssigned => this.Type == QueueType.Direct && this.PrinterId.HasValue;
}
