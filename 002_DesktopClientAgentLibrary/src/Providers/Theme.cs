/*
 * Two themes, with Dark as the default value zero.
 */
namespace DesktopClient.Agent.Library.Providers;

public enum Theme
{
    Dark,
    Light
}
