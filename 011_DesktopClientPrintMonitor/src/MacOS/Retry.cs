/*
 * Runs an action up to maxAttemptCount times and pauses retryInterval before each retry. It
 * returns the first successful result, or, if every attempt fails, throws an AggregateException
 * holding all of the failures. The void overload wraps the action in a function that returns null.
 */
using System.Runtime.Versioning;

namespace DesktopClient.PrintMonitor.MacOS;

[SupportedOSPlatform("macos")]
public static class Retry
{
    public static void Do(Action action, TimeSpan retryInterval, int maxAttemptCount = 3)
    {
        Do<object>(() =>
        {
            action();
            return null;
        }, retryInterval, maxAttemptCount);
    }

    public static T Do<T>(Func<T> action, TimeSpan retryInterval, int maxAttemptCount = 3)
    {
        List<Exception> exceptions = [];
        for (var attempted = 0; attempted < maxAttemptCount; attempted++)
        {
            try
            {
                if (attempted > 0)
                {
                    // With 3 attempts there are two pauses: one before the second try and one
                    // before the third.
                    Thread.Sleep(retryInterval);
                }
                return action();
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }
        }
        // When maxAttemptCount is zero or less, no attempt runs and an AggregateException with no
        // inner exceptions is thrown.
        throw new AggregateException(exceptions);
    }

    public static async Task<T> DoAsync<T>(Func<Task<T>> action, TimeSpan retryInterval, int maxAttemptCount = 3)
    {
        var exceptions = new List<Exception>();

        for (var attempted = 0; attempted < maxAttemptCount; attempted++)
        {
            try
            {
                if (attempted > 0)
                {
                    // Thread.Sleep blocks the calling thread even in this async form, instead of
                    // yielding the thread.
                    Thread.Sleep(retryInterval);
                }
                return await action();
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }
        }
        throw new AggregateException(exceptions);
    }
}
