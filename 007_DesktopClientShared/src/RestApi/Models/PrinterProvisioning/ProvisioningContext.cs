/*
 * Names two provisioning contexts, user and machine, with explicit values zero and one.
 */
namespace DesktopClient.Shared.RestApi.Models.PrinterProvisioning;

public enum ProvisioningContext
{
    User=0,
    Machine=1
}
