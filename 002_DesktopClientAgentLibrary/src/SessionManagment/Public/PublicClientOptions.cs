/*
 * Settings for public clients; InteractionTimeout defaults to one minute.
 */
using System;

namespace DesktopClient.Agent.Library.SessionManagment.Public
{
    public class PublicClientOptions
    {
        public TimeSpan InteractionTimeout { get; set; } = TimeSpan.FromMinutes(1);
    }
}
