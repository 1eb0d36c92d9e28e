/*
 * Holds the chosen login methods and browser with value equality. Equals, GetHashCode and both
 * operators compare only LoginMethods and Browser. Both properties are settable, so changing
 * either one changes the hash code of an instance that is already stored in a hash set or used as
 * a key.
 */
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models;
using System;
using System.Collections.Generic;

namespace DesktopClient.Agent.Library.Providers.Authentication
{
    public sealed class AuthenticationOptions : IEquatable<AuthenticationOptions>
    {
        public LoginMethods LoginMethods { get; set; }
        public BrowserType Browser { get; set; }

        public override bool Equals(object? obj)
        {
            return obj is AuthenticationOptions other
                   && LoginMethods == other.LoginMethods
                   && Browser == other.Browser;
        }

        public bool Equals(AuthenticationOptions? other)
        {
            // Delegates to the object overload, which also returns false for null.
            return Equals((object?)other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(LoginMethods, Browser);
        }

        public static bool operator ==(AuthenticationOptions? left, AuthenticationOptions? right)
        {
            // EqualityComparer.Default treats two nulls as equal and one null as unequal before it
            // calls Equals.
            return EqualityComparer<AuthenticationOptions>.Default.Equals(left, right);
        }

        public static bool operator !=(AuthenticationOptions? left, AuthenticationOptions? right)
        {
            return !(left == right);
        }
    }
}
