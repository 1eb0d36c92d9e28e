/*
 * Defines an exception type that can be created either without arguments or with a message.
 */
using System;

namespace DesktopClient.Agent.Library.Exceptions
{
    public class IncompatibleServerException : Exception
    {
        public IncompatibleServerException()
        {
        }

        public IncompatibleServerException(string message) : base(message)
        {
        }
    }
}
