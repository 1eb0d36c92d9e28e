/*
 * Contract for a cancellable, asynchronous start-up of a printer driver model repository.
 */
namespace PrinterDriverCore.Drivers;

internal interface IPrinterDriversModelRepository
{
	Task InitializeAsync(CancellationToken ct);
}
