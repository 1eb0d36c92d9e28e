/*
 * Exception marking a canceled reauthentication, with a default message, a custom message or an
 * inner exception.
 */
using System;

namespace DesktopClient.Shared.Security.OAuth2;

public class ReauthenticationCanceledException : Exception
{
    public ReauthenticationCanceledException()
        : base("Reauthentication canceled")
    { }

    public ReauthenticationCanceledException(string message)
        : base(message)
    { }

    public ReauthenticationCanceledException(string message, Exception innerException)
        : base(message, innerException)
    { }
}
