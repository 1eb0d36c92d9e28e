/*
 * Groups one ProtocolOptions entry for each of Air, Ipps, Lpr and Raw; any of them may be null.
 */
namespace DesktopClient.Shared.RestApi.Models;

public class ProtocolsOptions
{
    public ProtocolOptions Air { get; set; }
    public ProtocolOptions Ipps { get; set; }
    public ProtocolOptions Lpr { get; set; }
    public ProtocolOptions Raw { get; set; }
}
