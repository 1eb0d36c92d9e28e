namespace DesktopClient.Shared.Models;

[Flags]
public enum LoginMethods
{
    None = 0,
    Builtin = 1,
    OAuth2 = 2,
    AuthCode = 4,
    ShortCode = 8,
    EmailPassword = 16,
    WindowsIntegratedAuthentication = 32,
    SilentAuthentication = 64
}
