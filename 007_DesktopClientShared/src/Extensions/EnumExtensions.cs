using System;

namespace DesktopClient.Shared.Extensions;

public static class EnumExtensions
{
    /// <summary>
    /// True only when every given flag is fully set in value. At least one flag is required.
    /// Example: 0b0110 with 0b0100 gives true, and with 0b0001 gives false.
    /// </summary>
    public static bool HasFlags<T>(this T value, params T[] flags) where T : Enum
    {
        if (flags == null || flags.Length == 0)
            throw new ArgumentException("At least one flag must be provided.", nameof(flags));

        // Widening to long keeps the masks valid for any underlying enum type.
        var valueLong  = Convert.ToInt64(value);

        foreach (var flag in flags)
        {
            var flagLong = Convert.ToInt64(flag);

            if ((valueLong & flagLong) != flagLong)
                return false;
        }

        return true;
    }
}
