/*
 * Exception named for an authorization-code timeout, with a parameterless constructor and one that
 * wraps a message and an inner exception.
 */
namespace DesktopClient.Agent.Library.Providers.Authentication;
public class AuthorizationCodeTimeoutException : Exception
{
    public AuthorizationCodeTimeoutException()
    {
    }

    public AuthorizationCodeTimeoutException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
