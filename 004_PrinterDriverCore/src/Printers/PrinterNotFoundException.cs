namespace PrinterDriverCore.Printers
{
    /// <summary>
    /// Exception thrown when printer not exists or not installed.
    /// </summary>
    public class PrinterNotFoundException : Exception
    {
        /// <summary>
        /// Exception thrown when printer not exists or not installed.
        /// </summary>
        public PrinterNotFoundException()
        {
        }

        /// <summary>
        /// Exception thrown when printer not exists or not installed.
        /// </summary>
        /// <param name="message">Error message.</param>
        public PrinterNotFoundException(string? message) : base(message)
        {
        }

        /// <summary>
        /// Exception thrown when printer not exists or not installed.
        /// </summary>
        /// <param name="message">Error message.</param>
        /// <param name="innerException">Original exception.</param>
        public PrinterNotFoundException(string? message, Exception? innerException) : base(message, innerException)
        {
        }
    }
}
