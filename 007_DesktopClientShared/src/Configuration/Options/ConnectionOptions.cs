namespace DesktopClient.Shared.Configuration.Options;

/// <summary>
/// Bound from the "ConnectionInfo" section. Equality covers address and port, so a reload
/// that changes neither raises no change.
/// </summary>
public class ConnectionOptions : IEquatable<ConnectionOptions>
{
    public string ServerAddress { get; set; } = string.Empty;
    public int ServerPort { get; set; }

    public bool Equals(ConnectionOptions? other)
    {
        return other is not null && ServerAddress == other.ServerAddress && ServerPort == other.ServerPort;
    }

    public override bool Equals(object? obj) => Equals(obj as ConnectionOptions);

    public override int GetHashCode() => HashCode.Combine(ServerAddress, ServerPort);
}
