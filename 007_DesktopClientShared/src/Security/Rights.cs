/*
 * Combinable bit flags of rights, where None is zero and ManageSettings is the lowest bit.
 */
namespace DesktopClient.Shared.Security;

[Flags]
public enum Rights
{
    None = 0,

    ManageSettings = 0b_0000_0001,
}
