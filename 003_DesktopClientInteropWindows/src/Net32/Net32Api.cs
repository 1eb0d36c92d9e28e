using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace DesktopClient.Interop.Windows.Net32;

/// <summary>
/// Reads the device's Active Directory and Azure AD join state from netapi32.
/// </summary>
[SupportedOSPlatform("windows")]
public static class Net32Api
{
    private const int NetSetupDomainName = 3;

    /// <summary>
    /// Null when the device is not joined to a domain or the state cannot be read.
    /// </summary>
    public static ADJoinInformation? GetADJoinInformation()
    {
        if (NetGetJoinInformation(null, out var nameBuffer, out var status) != 0)
            return null;

        try
        {
            return status == NetSetupDomainName ? new ADJoinInformation(Marshal.PtrToStringUni(nameBuffer)!) : null;
        }
        finally
        {
            NetApiBufferFree(nameBuffer);
        }
    }

    /// <summary>
    /// Null when the device has no Azure AD join or the state cannot be read.
    /// </summary>
    public static AzureJoinInformation? GetAzureJoinInformation()
    {
        if (NetGetAadJoinInformation(null, out var infoBuffer) != 0 || infoBuffer == IntPtr.Zero)
            return null;

        try
        {
            var info = Marshal.PtrToStructure<DSREG_JOIN_INFO>(infoBuffer);
            var user = info.pUserInfo == IntPtr.Zero
                ? null
                : new AzureUser(Marshal.PtrToStructure<DSREG_USER_INFO>(info.pUserInfo).pszUserEmail);
            return new AzureJoinInformation((AzureJoinState)info.joinType, info.pszTenantId ?? string.Empty, user!);
        }
        finally
        {
            NetFreeAadJoinInformation(infoBuffer);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DSREG_JOIN_INFO
    {
        public int joinType;
        public IntPtr pJoinCertificate;
        public string? pszDeviceId;
        public string? pszIdpDomain;
        public string? pszTenantId;
        public string? pszJoinUserEmail;
        public string? pszTenantDisplayName;
        public string? pszMdmEnrollmentUrl;
        public string? pszMdmTermsOfUseUrl;
        public string? pszMdmComplianceUrl;
        public string? pszUserSettingSyncUrl;
        public IntPtr pUserInfo;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DSREG_USER_INFO
    {
        public string? pszUserEmail;
        public string? pszUserKeyId;
        public string? pszUserKeyName;
    }

    [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int NetGetJoinInformation(string? lpServer, out IntPtr lpNameBuffer, out int bufferType);

    [DllImport("netapi32.dll")]
    private static extern int NetApiBufferFree(IntPtr buffer);

    [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int NetGetAadJoinInformation(string? pcszTenantId, out IntPtr ppJoinInfo);

    [DllImport("netapi32.dll")]
    private static extern void NetFreeAadJoinInformation(IntPtr pJoinInfo);
}
