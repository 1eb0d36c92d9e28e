/*
 * Pipe names for the local connection: a bare name on Windows, a filesystem path on Unix.
 */
namespace DesktopClient.Shared.Configuration
{
    public static class NamedPipeConstants
    {
        public static string WindowsPipeName => "mdc.pipe";
        public static string UnixPipeName => "/var/run/cz.fennono.mdc/mdc.pipe";
    }
}
