/*
 * Records that group a device's Active Directory and Azure join details, the latter as join state,
 * tenant ID and user.
 */
using System.Runtime.Versioning;
using Vanara.PInvoke;

namespace DesktopClient.Interop.Windows.Net32;

[SupportedOSPlatform("windows")]
public record DeviceJoinInformation(
    ADJoinInformation ActiveDirectory,
    AzureJoinInformation Azure
);

[SupportedOSPlatform("windows")]
public record AzureJoinInformation(
    AzureJoinState JoinState,
    string TenantId,
    AzureUser User
);
