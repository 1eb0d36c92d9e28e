namespace DesktopClient.Shared.RestApi.Models;

public enum SearchProperty
{
    Code,
    Name,
    CodeOrName
}
