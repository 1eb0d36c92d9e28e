/*
 * Holds app and storage options, each wrapped in IOptions, plus a maximum logo size that defaults
 * to 400 by 400 when not set.
 */
using System.Drawing;
using Microsoft.Extensions.Options;
using DesktopClient.Shared.Configuration.Options;

namespace DesktopClient.Agent.Library.Configuration
{
    public class LogoProviderOptions
    {
        public IOptions<AppOptions> AppOptions { get; set; }

        public IOptions<StorageOptions> StorageOptions { get; set; }

        public Size MaxLogoSize { get; set; } = new Size(400, 400);
    }
}
