namespace Sellerex.Async;

public interface IStartableService
{
    Task StartAsync(CancellationToken ct);

    Task StopAsync(CancellationToken ct);
}
