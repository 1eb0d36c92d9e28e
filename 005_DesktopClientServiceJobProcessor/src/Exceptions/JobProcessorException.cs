/*
 * Exception whose message and unrecoverable flag are both fixed at construction; the flag is
 * exposed read-only.
 */
using System;

namespace DesktopClient.Service.JobProcessor.Exceptions
{
    public class JobProcessorException : Exception
    {
	    public bool Unrecoverable { get; }


	    public JobProcessorException(string message, bool unrecoverable) : base(message) 
	    {
			Unrecoverable = unrecoverable;
	    }
    }
}
