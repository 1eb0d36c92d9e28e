namespace Sellerex.Extensions;

public static class EnumerableExtensions
{
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
        {
            action(item);
        }
    }

    public static bool Exists<T>(this IEnumerable<T> source, Func<T, bool> match) => source.Any(match);

    public static T? Find<T>(this IEnumerable<T> source, Func<T, bool> match) => source.FirstOrDefault(match);

    /// <summary>
    /// The items up to and including the first one that matches.
    /// </summary>
    public static IEnumerable<T> TakeUntil<T>(this IEnumerable<T> source, Func<T, bool> predicate)
    {
        foreach (var item in source)
        {
            yield return item;
            if (predicate(item))
            {
                yield break;
            }
        }
    }
}
