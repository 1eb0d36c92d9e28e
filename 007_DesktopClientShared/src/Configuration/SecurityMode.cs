namespace DesktopClient.Shared.Configuration;

public enum SecurityMode
{
    AllowUntrusted,
    Hybrid
}
