/*
 * Attaches continuations to tasks that report faults instead of letting them go unobserved: one
 * hands the task's AggregateException to a callback, the other flattens it and logs each inner
 * exception, sending socket errors through HandleException for a readable message. Both run on the
 * given scheduler, or the default pool scheduler when none is passed. Awaiting the returned
 * continuation does not rethrow the original fault.
 */
using DesktopClient.Shared.Network;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace DesktopClient.Shared.Exceptions
{
    public static class TaskExtensions
    {
        public static Task ContinueOnException(this Task task, Action<Exception> onException, TaskScheduler scheduler = null)
        {
            return task.ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    // The whole AggregateException is passed, not its inner exceptions; a canceled
                    // task has a null Exception, so it never reaches the callback.
                    onException(t.Exception);
                }
            }, scheduler ?? TaskScheduler.Default);
        }

        public static Task WithSocketExceptionHandler(this Task task, ILogger logger, EventId eventId, TaskScheduler scheduler = null)
        {
            return task.ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    // Flatten unwraps nested AggregateExceptions so that each leaf fault gets its
                    // own log entry.
                    foreach (var ex in t.Exception.Flatten().InnerExceptions)
                    {
                        if (ex is SocketException sex)
                            HandleException(sex, logger, eventId);
                        else
                            logger.LogError(eventId, ex, "Task error: '{Message}'", ex.Message);
                    }
                }

            }, scheduler ?? TaskScheduler.Default);
        }

        /// <summary>
        /// This method doesnt not block calling thread and prints socket exception to logger
        /// periodic jobs exceptions should be logged using this method.
        /// </summary>
        public static void HandleException(this SocketException sex, ILogger logger, EventId eventId)
        {
            var msg = sex.SocketErrorCode.ToHumanMessage();
            logger.LogError(eventId, "Network socket error: '{Message}'", msg);
        }
    }
}
