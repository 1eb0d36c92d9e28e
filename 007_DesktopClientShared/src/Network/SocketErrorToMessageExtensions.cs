/*
 * Turns a System.Net.Sockets.SocketError code into a short English phrase for display, through one
 * extension method called as error.ToHumanMessage(). The mapping is a single switch expression
 * with a fixed string for each listed enum name and a catch-all default. It keeps no state and
 * does no I/O, so it can be called from any thread and in any order.
 */
namespace DesktopClient.Shared.Network
{
    /// <summary>
    /// The class is static so the method can be declared as an extension, and callers need the
    /// DesktopClient.Shared.Network namespace in scope to see it.
    /// </summary>
    public static class SocketErrorToMessageExtensions
    {
        /// <summary>
        /// SocketError is an enum, so the argument can never be null, and every path returns a
        /// non-null string literal without throwing. This includes integer values cast to the enum
        /// that match no named member.
        /// </summary>
        public static string ToHumanMessage(this System.Net.Sockets.SocketError socketError)
        {
            // Each arm matches one enum constant, so the order of the arms has no effect on the
            // result. Most phrases are the member name split into words: TimedOut gives "Timeout"
            // and TooManyOpenSockets gives "Too many opened sockets". The discard arm catches any
            // other value, such as (SocketError)12345, and returns the same text as
            // SocketError.SocketError, so the two cannot be told apart by the message.
            return socketError switch {
                System.Net.Sockets.SocketError.SocketError => "Unspecified socket error",
                System.Net.Sockets.SocketError.Success => "Result",
                System.Net.Sockets.SocketError.OperationAborted => "Operation aborted",
                System.Net.Sockets.SocketError.IOPending => "IO pending error",
                System.Net.Sockets.SocketError.Interrupted => "Interrupted",
                System.Net.Sockets.SocketError.AccessDenied => "Access Denied",
                System.Net.Sockets.SocketError.Fault => "Fault",
                System.Net.Sockets.SocketError.InvalidArgument => "Invalid Argument",
                System.Net.Sockets.SocketError.TooManyOpenSockets => "Too many opened sockets",
                System.Net.Sockets.SocketError.WouldBlock => "Would block",
                System.Net.Sockets.SocketError.InProgress => "In progress",
                System.Net.Sockets.SocketError.AlreadyInProgress => "Already in progress",
                System.Net.Sockets.SocketError.NotSocket => "Not socket",
                System.Net.Sockets.SocketError.DestinationAddressRequired => "Destination address required",
                System.Net.Sockets.SocketError.MessageSize => "Message size",
                System.Net.Sockets.SocketError.ProtocolType => "Protocol type",
                System.Net.Sockets.SocketError.ProtocolOption => "Protocol options",
                System.Net.Sockets.SocketError.ProtocolNotSupported => "Protocol not supported",
                System.Net.Sockets.SocketError.SocketNotSupported => "Socket not supported",
                System.Net.Sockets.SocketError.OperationNotSupported => "Operation not supported",
                System.Net.Sockets.SocketError.ProtocolFamilyNotSupported => "Protocol family not supported",
                System.Net.Sockets.SocketError.AddressFamilyNotSupported => "Address family not supported",
                System.Net.Sockets.SocketError.AddressAlreadyInUse => "Address already in use",
                System.Net.Sockets.SocketError.AddressNotAvailable => "Address not available",
                System.Net.Sockets.SocketError.NetworkDown => "Network down",
                System.Net.Sockets.SocketError.NetworkUnreachable => "Network unreachable",
                System.Net.Sockets.SocketError.NetworkReset => "Network reset",
                System.Net.Sockets.SocketError.ConnectionAborted => "Connection aborted",
                System.Net.Sockets.SocketError.ConnectionReset => "Connection reset",
                System.Net.Sockets.SocketError.NoBufferSpaceAvailable => "No buffer space available",
                System.Net.Sockets.SocketError.IsConnected => "Is connected",
                System.Net.Sockets.SocketError.NotConnected => "Not connected",
                System.Net.Sockets.SocketError.Shutdown => "Shutdown",
                System.Net.Sockets.SocketError.TimedOut => "Timeout",
                System.Net.Sockets.SocketError.ConnectionRefused => "Connection refused",
                System.Net.Sockets.SocketError.HostDown => "Host down",
                System.Net.Sockets.SocketError.HostUnreachable => "Host unreachable",
                System.Net.Sockets.SocketError.ProcessLimit => "Process limit",
                System.Net.Sockets.SocketError.SystemNotReady => "System not ready",
                System.Net.Sockets.SocketError.VersionNotSupported => "Version not supported",
                System.Net.Sockets.SocketError.NotInitialized => "Not initialized",
                System.Net.Sockets.SocketError.Disconnecting => "Disconnecting",
                System.Net.Sockets.SocketError.TypeNotFound => "Type not found",
                System.Net.Sockets.SocketError.HostNotFound => "Host not found",
                System.Net.Sockets.SocketError.TryAgain => "Try again",
                System.Net.Sockets.SocketError.NoRecovery => "No recovery",
                System.Net.Sockets.SocketError.NoData => "No data",
                _ => "Unspecified socket error",
            };
        }
    }
}
