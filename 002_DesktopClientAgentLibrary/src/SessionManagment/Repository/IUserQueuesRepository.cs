/*
 * Queues keyed by int: get one by name, all as held, or all after a forced update. QueueChanged
 * passes the whole dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DesktopClient.Shared.RestApi.Models;

namespace DesktopClient.Agent.Library.SessionManagment.Repository;

public interface IUserQueuesRepository
{
    Task<Queue> GetQueueAsync(string name);
    Task<Dictionary<int, Queue>> GetQueuesAsync();
    Task<Dictionary<int, Queue>> ForceUpdateAndGetQueuesAsync();

    event EventHandler<Dictionary<int, Queue>> QueueChanged;
}
