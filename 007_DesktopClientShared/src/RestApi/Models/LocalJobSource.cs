namespace DesktopClient.Shared.RestApi.Models;

public enum LocalJobSource
{
    Lpm,
    Fallback,
    DirectIpp,
    SpoolFileWin
}
