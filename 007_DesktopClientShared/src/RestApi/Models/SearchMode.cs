namespace DesktopClient.Shared.RestApi.Models;

public enum SearchMode
{
    Contains,
    StartsWith
}
