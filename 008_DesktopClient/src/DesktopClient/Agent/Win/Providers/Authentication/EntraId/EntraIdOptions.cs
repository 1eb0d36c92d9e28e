/*
 * Holds two Entra ID logging switches: verbose output and PII inclusion.
 */
namespace DesktopClient.Agent.Win.Providers.Authentication.EntraId;

public class EntraIdOptions
{
	public bool VerboseLogging { get; set; }

	public bool EnablePiiLogging { get; set; }
}
