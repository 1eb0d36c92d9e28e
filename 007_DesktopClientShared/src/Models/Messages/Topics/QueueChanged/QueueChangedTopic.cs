namespace DesktopClient.Shared.Models.Messages.Topics.QueueChanged;

public class QueueChangedTopic : Subscribe
{
    private static readonly string Topic = "queue.changed";

    /// <summary>
    /// The override initializer runs before the base constructor assigns Topic, so Data already
    /// exists when base(Topic) writes to it.
    /// </summary>
    public override SubscribeData Data { get; init; } = new() { Topic = Topic };

    public QueueChangedTopic() : base(Topic)
    {
    }
}
