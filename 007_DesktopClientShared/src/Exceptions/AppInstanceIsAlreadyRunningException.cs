using System;

namespace DesktopClient.Shared.Exceptions
{
    /// <summary>
    /// Exception is thrown when other instance (process) is running when it should be only one (singleton).
    /// </summary>
    public class AppInstanceIsAlreadyRunningException : Exception
    {
        /// <summary>
        /// The parameterless form supplies a default message, so callers can throw it without
        /// describing the other instance.
        /// </summary>
        public AppInstanceIsAlreadyRunningException()
            : base("There is already running another instance of the application") { }

        public AppInstanceIsAlreadyRunningException(string message)
            : base(message) { }

        public AppInstanceIsAlreadyRunningException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
