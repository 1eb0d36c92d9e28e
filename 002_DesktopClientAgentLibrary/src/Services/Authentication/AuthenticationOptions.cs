/*
 * Holds the set of enabled login methods that authentication strategies read through an options
 * monitor. Two instances are equal when their LoginMethods values match, and the hash code is
 * built from that one value, so equality and hashing agree.
 */
using DesktopClient.Shared.Models;

namespace DesktopClient.Agent.Library.Services.Authentication
{
    public sealed class AuthenticationOptions : IEquatable<AuthenticationOptions>
    {
        public LoginMethods LoginMethods { get; set; }

        public override bool Equals(object? obj)
        {
            return obj is AuthenticationOptions options && LoginMethods == options.LoginMethods;
        }

        public bool Equals(AuthenticationOptions? other)
        {
            // Routes through the object overload, so a null argument yields false; the == operator
            // treats two nulls as equal.
            return Equals((object?)other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(LoginMethods);
        }

        public static bool operator ==(AuthenticationOptions? left, AuthenticationOptions? right)
        {
            return EqualityComparer<AuthenticationOptions?>.Default.Equals(left, right);
        }

        public static bool operator !=(AuthenticationOptions? left, AuthenticationOptions? right)
        {
            return !(left == right);
        }
    }
}
