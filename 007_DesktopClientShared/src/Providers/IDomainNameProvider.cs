namespace DesktopClient.Shared.Providers;

public interface IDomainNameProvider
{
    string Domain { get; }
}
