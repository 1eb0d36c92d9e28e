/*
 * Collects the machine's Active Directory and Azure join state from native Net32Api calls and
 * returns both as one diagnostic entry under a fixed key. The Azure part becomes an anonymous
 * object with the join state as text, the tenant id and a shortened user email. It is null when
 * the native call returns nothing.
 */
using System;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.Providers.SystemInfo;
using DesktopClient.Interop.Windows.Net32;

namespace DesktopClient.Agent.Win.Providers.DiagnosticData;

internal class AdAzureJoinedProvider : IDiagnosticDataProvider
{
    private const string Key = "AdAzureJoined";

    public Task<Library.Providers.SystemInfo.DiagnosticData> GetDataAsync()
    {
        var adJoinInfo = Net32Api.GetADJoinInformation();

        return Task.FromResult(new Library.Providers.SystemInfo.DiagnosticData(Key, new
        {
            AdJoinInfo = adJoinInfo,
            AzureJoinInfo = GetAzureJoinInformation(),
        }));
    }

    private object? GetAzureJoinInformation()
    {
        // A null result yields a null AzureJoinInfo in the diagnostic entry instead of an empty
        // object.
        var azureJoinInfo = Net32Api.GetAzureJoinInformation();

        if (azureJoinInfo == null)
        {
            return null;
        }

        return new
        {
            JoinState = azureJoinInfo.JoinState.ToString(),
            TenantId = azureJoinInfo.TenantId,
            Email = azureJoinInfo.User != null ? TruncateEmail(azureJoinInfo.User.Email!) : null,
        };
    }

    private static string TruncateEmail(string email)
    {
        var emailParts = email.Split('@');
        if (emailParts.Length != 2)
        {
            return email;
        }

        var emailPart = emailParts[0];
        var domainPart = emailParts[1];
        var threshold = 2;
        if (emailPart.Length <= threshold * 2)
        {
            return email;
        }
        return $"{emailPart.AsSpan(0, threshold)}...{emailPart.AsSpan(emailPart.Length - threshold)}@{domainPart}";
    }
}
