using System;

namespace DesktopClient.Agent.Library.SessionManagment;

/// <summary>
/// Represents the options for the public user session.
/// </summary>
public class PublicClientOptions
{
	/// <summary>
	/// The time after which a public user session is closed if it has not been closed before.
	/// </summary>
	public TimeSpan InteractionTimeout { get; set; } = TimeSpan.FromMinutes(1);
}
