namespace Sellerex.Async;

/// <summary>
/// Sleep durations by retry attempt: exponential backoff with random jitter, capped.
/// </summary>
public static class WellKnownRetryStrategies
{
    public static readonly Func<int, TimeSpan> ExponentialBackoffWithJitterMax30Sec = attempt => ExponentialBackoffWithJitter(attempt, TimeSpan.FromSeconds(30));

    public static readonly Func<int, TimeSpan> ExponentialBackoffWithJitterMax2Minutes = attempt => ExponentialBackoffWithJitter(attempt, TimeSpan.FromMinutes(2));

    private static TimeSpan ExponentialBackoffWithJitter(int attempt, TimeSpan max)
    {
        var seconds = Math.Min(Math.Pow(2, Math.Clamp(attempt - 1, 0, 30)), max.TotalSeconds);
        var jitter = Random.Shared.NextDouble() * seconds * 0.2;
        return TimeSpan.FromSeconds(Math.Min(seconds + jitter, max.TotalSeconds));
    }
}
