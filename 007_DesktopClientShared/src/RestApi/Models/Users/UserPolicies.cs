/*
 * Three boolean flags, ForceBW, ForceDuplex and ForceTonerSave, each false unless set.
 */
namespace DesktopClient.Shared.RestApi.Models.Users;

public class UserPolicies
{
    public bool ForceBW { get; set; }
    public bool ForceDuplex { get; set; }
    public bool ForceTonerSave { get; set; }
}
