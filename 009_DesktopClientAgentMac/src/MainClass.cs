using AppKit;

namespace DesktopClient.Agent.Mac;

static class MainClass
{
    static void Main(string[] args)
    {
        // Init must run before Main, because Main starts the run loop and does not return while
        // the app is running.
        NSApplication.Init();
        NSApplication.Main(args);
    }
}
