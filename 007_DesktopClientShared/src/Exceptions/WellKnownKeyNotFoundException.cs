/*
 * A KeyNotFoundException that also carries the missing key in Key for handlers to read; the
 * two-argument constructor leaves the inner exception null.
 */
using System;
using System.Collections.Generic;

namespace DesktopClient.Shared.Exceptions
{
    public class WellKnownKeyNotFoundException : KeyNotFoundException
    {
        public WellKnownKeyNotFoundException(Object key, string message) : this(key, message, null)
        {
        }

        public WellKnownKeyNotFoundException(Object key, string message, Exception innerException) : base(message, innerException)
        {
            Key = key;
        }

        public Object Key { get; private set; }
    }
}
