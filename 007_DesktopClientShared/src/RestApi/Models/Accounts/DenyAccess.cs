namespace DesktopClient.Shared.RestApi.Models.Accounts;

[Flags]
public enum DenyAccess
{
    None = 0,
    Print = 1,
    PrintMono = 2,
    PrintColor = 4
}
