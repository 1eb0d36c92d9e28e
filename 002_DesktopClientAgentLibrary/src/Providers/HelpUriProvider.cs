using System;
using System.Globalization;
using System.Runtime.InteropServices;
using DesktopClient.Shared.Configuration.Options;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Library.Providers;

public class HelpUriProvider
    {
        private const string WindowAppIdentifier = "mdc.win.help";
        private const string MacOsAppIdentifier = "mdc.mac.help";

        public HelpUriProvider(IOptions<AppOptions> appOptions)
        {
            // Only the "FennoNo" brand gets a help link. Every other brand leaves Uri null, so
            // callers must handle null.
            if (appOptions.Value.Brand == "FennoNo")
            {
                var identifier = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? WindowAppIdentifier : MacOsAppIdentifier;
                Uri = new Uri($"https://redirect.helpdesk.example/?id={identifier}&version={appOptions.Value.Version.ToString(2)}&l={CultureInfo.CurrentCulture.Name}");
            }
        }

        public Uri Uri { get; }
    }
