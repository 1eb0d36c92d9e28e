/*
 * Opens an online help page for a topic, version and language by launching a URL built from them
 * through the shell's default handler.
 */
using System.Diagnostics;
using System.Runtime.Versioning;

namespace DesktopClient.Agent.Mac.Control;

public static class OnlineHelpExtension
{
    public static void ShowOnlineHelp(string id, string lang, string version)
    {
        var link = $"http://redirect.helpdesk.example/?id={id}&version={version}&l={lang}";

        Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = link });
    }
}
