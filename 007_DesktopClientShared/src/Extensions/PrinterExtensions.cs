/*
 * Checks whether a printer answers an ICMP ping at its IpAddress, waiting one second by default.
 */
using DesktopClient.Shared.RestApi.Models;
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace DesktopClient.Shared.Extensions
{
    public static class PrinterExtensions
    {
        public static Task<bool> IsAvailable(this Printer printer)
            => IsAvailable(printer, TimeSpan.FromSeconds(1));

        public static async Task<bool> IsAvailable(this Printer printer, TimeSpan timeout)
        {
            // An empty address is a caller error and throws instead of reporting the printer as
            // unavailable.
            if (string.IsNullOrEmpty(printer.IpAddress))
            {
                throw new InvalidOperationException("Printer has empty address");
            }

            var ping = new Ping();

            try
            {
                var reply = await ping.SendPingAsync(printer.IpAddress, timeout);
                return reply.Status == IPStatus.Success;
            }
            catch
            {
                // Any ping failure, such as an unresolvable host or a network error, counts as
                // unavailable instead of propagating.
                return false;
            }
        }
    }
}
