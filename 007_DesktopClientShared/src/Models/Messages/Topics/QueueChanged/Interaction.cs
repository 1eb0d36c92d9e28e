namespace DesktopClient.Shared.Models.Messages.Topics.QueueChanged;

/// <summary>
/// Each flag is nullable, so an absent value stays distinguishable from false.
/// </summary>
public class Interaction
{
    public bool? Project { get; init; }

    public bool? PaymentAccount { get; init; }

    public bool? Script { get; init; }
}
