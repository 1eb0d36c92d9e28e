/*
 * Exception thrown when the print server returns no logged-in user while a session refreshes its
 * user.
 */
using System;

namespace DesktopClient.Agent.Library.SessionManagment;

public class InvalidUserException : Exception
{
    public InvalidUserException() { }
    public InvalidUserException(string message) : base(message) { }
    public InvalidUserException(string message, Exception innerException) 
        : base(message, innerException) { }
}
