namespace DesktopClient.Shared.Models.Messages.Topics.QueueChanged;

/// <summary>
/// Queue client options. Interaction is null when it is absent from the message.
/// </summary>
public class Client
{
    public Interaction Interaction { get; init; }


}
