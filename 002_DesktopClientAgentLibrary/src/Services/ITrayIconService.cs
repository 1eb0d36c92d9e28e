/*
 * Tray icon service exposing a single parameterless Initialize call.
 */
namespace DesktopClient.Agent.Library.Services;

public interface ITrayIconService
{
    void Initialize();
}
