namespace DesktopClient.Shared.Providers;

public interface IUsernameFormatter
{
    string FormatUsername(string username);
}
