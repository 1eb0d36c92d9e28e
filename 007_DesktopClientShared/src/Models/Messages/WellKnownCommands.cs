namespace DesktopClient.Shared.Models.Messages;

public static class WellKnownCommands
{
	/// <summary>
	/// Command type string compared against CommandData.Type.
	/// </summary>
	public static readonly string ReleaseClientSpoolingJob = "mdc.releaseClientSpoolingJob";
}
