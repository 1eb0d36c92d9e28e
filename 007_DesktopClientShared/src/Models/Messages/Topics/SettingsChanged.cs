using System.Collections.Generic;

namespace DesktopClient.Shared.Models.Messages.Topics;

/// <summary>
/// Payload of the settings topic. Properties is null when the message omits it.
/// </summary>
public class SettingsChanged
{
    public Dictionary<string, string> Properties { get; init; }
}
