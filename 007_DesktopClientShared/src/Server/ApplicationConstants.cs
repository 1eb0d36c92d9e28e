/*
 * Fixed GUID strings that identify the application's agent and service.
 */
namespace DesktopClient.Shared.Server;

public static class ApplicationConstants
{
    public const string ApplicationAgentGuid = "31a99166-0545-4466-862b-62778eb0ab37";
    public const string ApplicationServiceGuid = "5f7d12c5-c2db-456e-9ab3-09b8110be828";
}
