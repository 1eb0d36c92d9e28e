namespace DesktopClient.Shared.RestApi.Models;

public enum LocalJobState
{
    Unknown,
    Created,
    AssingPrinter,
    ServerIdAssigned,
    HeldUntilRest,
    Statistics,
    Finished
}
