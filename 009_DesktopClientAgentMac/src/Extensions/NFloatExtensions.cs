namespace DesktopClient.Agent.Mac.Extensions;

internal static class NFloatExtensions
{
    /// <summary>
    /// For <see cref="double"/> and <see cref="float"/> it's recommended to use [approximate comparison](https://docs.microsoft.com/en-us/dotnet/standard/base-types/best-practices-floating-point#floating-point-comparison-issues) 
    /// </summary>
    /// <remarks>
    /// It's not ensured the same precision in runtime, 
    /// so use approximate equality instead of direct equality (==) to compare <see cref="double"/> and <see cref="float"/> 
    /// </remarks>
    /// <param name="value1">the value</param>
    /// <param name="value2">the other value</param>
    /// <returns>A value indicating if the values are almost equals</returns>
    public static bool AlmostEqualTo(this nfloat value1, nfloat value2) 
        => Math.Abs(value1 - value2) < 0.0000001;
}
