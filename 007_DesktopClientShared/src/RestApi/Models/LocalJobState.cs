namespace DesktopClient.Shared.RestApi.Models;

public enum LocalJobState
{
    Unknown,
    Created,
    AssingPrinter,
    ServerIdAssigned,
    Statistics,
    Finished,
    // A job printed by fallback while the server was unreachable is new to the local-job store,
    // so it is stored and accounted from the start, as an unknown job is.
    HeldUntilRest = Unknown
}
