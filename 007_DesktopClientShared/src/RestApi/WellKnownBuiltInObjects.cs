/*
 * Holds the fixed identifier used for the built-in local queue object.
 */
namespace DesktopClient.Shared.RestApi;

public static class WellKnownBuiltInObjects
{
    public const int LocalQueue = 8;
}
