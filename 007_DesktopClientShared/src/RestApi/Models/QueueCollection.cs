/*
 * Holds a possibly null list of queues alongside a separately set Count value.
 */
namespace DesktopClient.Shared.RestApi.Models;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

public class QueueCollection
{
    [AllowNull]
    public List<Queue> Queues { get; set; }

    public int Count { get; set; }
}
