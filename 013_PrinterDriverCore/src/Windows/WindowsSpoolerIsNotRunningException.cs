/*
 * Thrown when the print spooler service cannot be confirmed as running or cannot be started,
 * carrying a fixed message.
 */
namespace PrinterDriverCore.Windows
{
    public class WindowsSpoolerIsNotRunningException : Exception
    {
        public WindowsSpoolerIsNotRunningException()
            : base("Windows spooler is not running")
        {
        }
    }
}
