/*
 * Distinguishes client tokens from user tokens when OAuth2 tokens are requested.
 */
namespace DesktopClient.Shared.Security.OAuth2;

public enum TokenType
{
    Client,
    User
}
