/*
 * Holds three flags; NoInteraction is true only when Project, PaymentAccount and Script are all
 * false.
 */
namespace DesktopClient.Shared.RestApi.Models;

public class Interaction
{
    public bool Project { get; set; }
    public bool PaymentAccount { get; set; }
    public bool Script { get; set; }
    public bool NoInteraction => !this.PaymentAccount && !this.Project && !this.Script;
}
