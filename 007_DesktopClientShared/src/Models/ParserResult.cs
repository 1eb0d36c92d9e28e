namespace DesktopClient.Shared.Models;

public enum ParserResult
{
    NotParsed,
    Successful,
    Failed
}
