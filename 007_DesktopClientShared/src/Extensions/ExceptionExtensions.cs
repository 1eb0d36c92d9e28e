using System;
using System.Linq;

namespace DesktopClient.Shared.Extensions;

public static class ExceptionExtensions
{
    public static bool IsUnauthorizedAccessException(this AggregateException aggregateException, out UnauthorizedAccessException accessEx)
    {
        // Flatten searches nested aggregates. Only the first UnauthorizedAccessException is
        // returned, and it is null when there is none.
        accessEx = aggregateException.Flatten().InnerExceptions.FirstOrDefault(x => x is UnauthorizedAccessException) as UnauthorizedAccessException;

        return accessEx != null;
    }
}
