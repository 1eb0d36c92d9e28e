/*
 * Groups four option objects (authentication, app, public client and storage) into one mutable
 * settings class with no logic of its own, so any of them may be left null.
 */
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Agent.Library.SessionManagment.Public;
using DesktopClient.Shared.Configuration.Options;

namespace DesktopClient.Agent.Library.Configuration
{
    public class LoginWindowOptions
    {
        public AuthenticationOptions AuthenticationOptions { get; set; }

        public AppOptions AppOptions { get; set; }

        public PublicClientOptions PublicClientOptions { get; set; }

        public StorageOptions StorageOptions { get; set; }
    }
}
