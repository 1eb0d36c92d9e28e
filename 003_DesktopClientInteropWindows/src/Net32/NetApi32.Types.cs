namespace DesktopClient.Interop.Windows.Net32;

/// <summary>
/// The Active Directory domain the device is joined to.
/// </summary>
public record ADJoinInformation(string Domain);

/// <summary>
/// Azure AD join kind (DSREG_JOIN_TYPE).
/// </summary>
public enum AzureJoinState
{
    NotJoined = 0,
    DeviceJoined = 1,
    WorkplaceJoined = 2,
}

public record AzureUser(string? Email);
