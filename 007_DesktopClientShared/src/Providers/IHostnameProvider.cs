namespace DesktopClient.Shared.Providers;

public interface IHostnameProvider
{
    string Hostname();
}
