
namespace DesktopClient.Shared.Models.Messages.Topics;

/// <summary>
/// Subscribes to "authenticators.changed" with no filters.
/// </summary>
public class AuthenticatorsChangedTopic : Subscribe
{
    private static readonly string Topic = "authenticators.changed";
    public AuthenticatorsChangedTopic() : base(Topic)
    {
        
    }
 
}
