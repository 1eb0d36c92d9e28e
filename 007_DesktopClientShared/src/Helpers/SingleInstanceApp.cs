using DesktopClient.Shared.Exceptions;

namespace DesktopClient.Shared.Helpers;

/// <summary>
/// Holds an exclusive lock on a file named after the id in the temp folder while alive, so a
/// second holder of the same id, in this or another process, is refused.
/// </summary>
public sealed class SingleInstanceApp : IDisposable
{
    private readonly FileStream _lock;

    /// <exception cref="AppInstanceIsAlreadyRunningException">Another holder has the id.</exception>
    public SingleInstanceApp(string appGuid)
    {
        var path = Path.Combine(Path.GetTempPath(), appGuid + ".lock");
        try
        {
            _lock = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose);
        }
        catch (IOException ex)
        {
            throw new AppInstanceIsAlreadyRunningException("There is already running another instance of the application", ex);
        }
    }

    public void Dispose()
    {
        _lock.Dispose();
    }
}
