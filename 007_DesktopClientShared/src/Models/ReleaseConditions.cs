namespace DesktopClient.Shared.Models;

public enum ReleaseConditions
{
    Immediate,
    NoUserInteraction,
    Authenticated,
    Online
}
