/*
 * Holds a reauthentication's OAuth2 token together with a Persist flag.
 */
using DesktopClient.Shared.RestApi.Models.Authentication;

namespace DesktopClient.Shared.Security.OAuth2;

public record ReauthenticationResult(
    OAuth2Token Token,
    bool Persist);
