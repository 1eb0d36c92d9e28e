namespace DesktopClient.Shared.RestApi.Models;

public enum Type
{
    Local
}
