namespace DesktopClient.Shared.Models.Messages.Commands;

public enum CommandResult
{
    Ok,
    Error,
    ErrorRetry
}
