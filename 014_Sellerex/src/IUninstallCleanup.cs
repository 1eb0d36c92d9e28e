namespace Sellerex;

public interface IUninstallCleanup
{
    string Name { get; }

    Task CleanUpAsync(CancellationToken cancellationToken);
}
