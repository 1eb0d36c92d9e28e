/*
 * ContainsAny is true when any needle is an ordinal substring, and false for no needles. Truncate
 * keeps maxChars characters and appends "...", so "abcdef" with 3 gives "abc...".
 */
using System;

namespace DesktopClient.Shared.Extensions
{
    public static class StringExtensions
    {
        public static bool ContainsAny(this string haystack, params string[] needles)
            => Array.Exists(needles, haystack.Contains);

        public static string Truncate(this string value, int maxChars)
            => value.Length <= maxChars ? value : string.Concat(value.AsSpan(0, maxChars), "...");
    }
}
