/*
 * Immutable server endpoint made of an address and a port plus an optional name, printed by
 * ToString as address:port, for example host:443.
 */
using System;

namespace DesktopClient.Shared.Configuration
{
    public class ConnectionInfo
    {
        public string Address { get; }
        public int Port { get; }
        public string? Name { get; }

        public ConnectionInfo(string address, int port, string? name = null)
        {
            Address = address;
            Port = port;
            Name = name;
        }

        public override string ToString() => $"{Address}:{Port}";
        /// <summary>
        /// Equality and the hash both use only Address and Port, so two entries that differ only in
        /// Name count as the same key in sets and dictionaries.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is ConnectionInfo info &&
                   Address == info.Address &&
                   Port == info.Port;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Address, Port);
        }
    }
}
