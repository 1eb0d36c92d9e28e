/*
 * Polls printer availability in the background and raises PrinterAvailabilityChecked with each
 * printer's id and availability on every round, until the checker is disposed. Start launches
 * CheckPrinters on the thread pool without awaiting it. Each round checks all printers in parallel
 * and then waits the interval. Dispose cancels the shared token, which ends the loop at the
 * parallel step or during the delay.
 */
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.RestApi.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.Providers.Fallback
{
    public class PrinterAvailabilityChecker : IDisposable
    {
        public event EventHandler<KeyValuePair<int, bool>>? PrinterAvailabilityChecked;

        private readonly IEnumerable<Printer> _printers;
        private readonly CancellationTokenSource _cancellationTokenSource = new();
        private bool disposedValue;

        private readonly TimeSpan _interval;

        public PrinterAvailabilityChecker(IEnumerable<Printer> printers, TimeSpan interval)
        {
            _printers = printers;
            _interval = interval;
        }

        public void Start()
        {
            // Each call starts another loop, and all loops share the same token.
            _ = Task.Run(CheckPrinters);
        }

        private async Task CheckPrinters()
        {
            try
            {
                while (!_cancellationTokenSource.IsCancellationRequested)
                {
                    await Parallel.ForEachAsync(_printers, _cancellationTokenSource.Token, async (printer, ct) =>
                    {
                        // The handler is copied to a local so that an unsubscribe between the null
                        // check and the call cannot null it. Handlers run on thread-pool threads
                        // and may be called concurrently for different printers.
                        var handler = PrinterAvailabilityChecked;
                        if (handler is not null)
                        {
                            handler(this,
                                new(printer.Id.Value, await printer.IsAvailable()));
                        }
                    });

                    // The wait starts after the slowest printer in the round has answered, so
                    // rounds are at least the interval apart.
                    await Task.Delay(_interval, _cancellationTokenSource.Token);
                }
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes any later Dispose call do nothing, so the token is cancelled and
            // disposed only once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _cancellationTokenSource.Cancel();
                    _cancellationTokenSource.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
