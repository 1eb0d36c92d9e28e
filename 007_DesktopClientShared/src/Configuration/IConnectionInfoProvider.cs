namespace DesktopClient.Shared.Configuration;

public interface IConnectionInfoProvider
{
    ConnectionInfo ConnectionInfo { get; }

    event EventHandler<ConnectionInfo> ConnectionInfoChanged;
}

/// <summary>
/// Address of the print server the client works with.
/// </summary>
public interface IPrintServerConnectionInfoProvider : IConnectionInfoProvider, IDisposable
{
}

/// <summary>
/// Address of the central server that hands out print server addresses.
/// </summary>
public interface ICentralServerConnectionInfoProvider : IConnectionInfoProvider, IDisposable
{
}
