/*
 * Exception for a job lookup that finds nothing, offering the three standard exception
 * constructors.
 */
using System;

namespace DesktopClient.Service.Exceptions;

public class JobNotFoundException:Exception
{
    public JobNotFoundException()
    {
    }

    public JobNotFoundException(string message) : base(message)
    {
    }

    public JobNotFoundException(string message, System.Exception innerException) : base(message, innerException)
    {
    }
}
