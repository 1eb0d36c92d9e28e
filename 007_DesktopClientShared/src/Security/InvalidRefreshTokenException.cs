/*
 * Exception signalling an invalid refresh token, wrapping the underlying cause.
 */
using System;

namespace DesktopClient.Shared.Security
{
    public class InvalidRefreshTokenException : Exception
    {
        public InvalidRefreshTokenException(Exception ex) : base("Refresh token is invalid", ex)
        {
        }
    }
}
