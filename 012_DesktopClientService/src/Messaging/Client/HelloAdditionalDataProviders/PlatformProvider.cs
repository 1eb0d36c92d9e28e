/*
 * Reports the host platform for the hello message: the OS version, an OS name and the OS
 * architecture, all read again on each access. DataChanged ignores subscribers and never fires.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.InteropServices;

namespace DesktopClient.Service.Messaging.Client.HelloAdditionalDataProviders
{
    internal class PlatformProvider : IHelloAdditionalDataProvider
    {
        public JProperty Data
        {
            get {
                return new JProperty("platform", new JObject
                {
                    new JProperty("os", new JObject
                    {
                        new JProperty("version", Environment.OSVersion.Version.ToString()),
                        new JProperty("name", RuntimeInformation.IsOSPlatform(OSPlatform.Windows)?"windows":"macos"),
                    }),
                    new JProperty("architecture", RuntimeInformation.OSArchitecture.ToString())
                });;
            }
        }

        public event EventHandler? DataChanged {
            add { }
            remove { }
        }
    }
}
