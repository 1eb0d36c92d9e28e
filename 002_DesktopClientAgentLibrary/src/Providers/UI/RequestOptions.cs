/*
 * Options for a login request. A null delay means the system browser opens without waiting.
 */
using System;

namespace DesktopClient.Agent.Library.Providers.UI;


public record RequestOptions
{
    public TimeSpan? WaitBeforeOpeningSystemBrowser { get; }

    public RequestOptions(TimeSpan? WaitBeforeOpeningSystemBrowser = null)
    {
        this.WaitBeforeOpeningSystemBrowser = WaitBeforeOpeningSystemBrowser;
    }

    /// <summary>
    /// Preset with a 5-second wait. Each access creates a new instance.
    /// </summary>
    public static RequestOptions WithSystemBrowserTimeout => new RequestOptions(TimeSpan.FromSeconds(5));
}
