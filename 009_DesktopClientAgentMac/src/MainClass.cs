using AppKit;

namespace DesktopClient.Agent.Mac;

static class MainClass
{
    static void Main(string[] args)
    {
        // Init must run before Main, because Main starts the run loop and does not return while
        // the app is running.
        NSApplication.Init();
        // The BootStrapper reads its settings from Contents/Resources under the working directory.
        Environment.CurrentDirectory = NSBundle.MainBundle.BundlePath;
        NSApplication.Main(args);
    }
}
