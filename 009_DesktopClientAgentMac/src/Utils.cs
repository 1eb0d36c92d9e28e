/*
 * AppKit helpers for bringing a window to the front, reading the dark-mode setting, checking
 * window focus and writing text to the pasteboard.
 */
using AppKit;
using Foundation;

namespace DesktopClient.Agent.Mac;

public static class Utils
{
    public static void MoveWindowToFront(NSWindowController controller, bool center = true)
    {
        // Marshals the work onto the main thread, where window calls must run, so callers on any
        // thread can use this method.
        NSRunningApplication.CurrentApplication.InvokeOnMainThread(
            () =>
            {
                controller.ShowWindow(null);
                if (center)
                {
                    controller.Window.Center();
                }

                controller.Window.MakeKeyAndOrderFront(NSRunningApplication.CurrentApplication);
                NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            }
        );
    }

    public static bool IsDarkAppearance()
    {
        // The key holds Dark in dark mode; when the key is absent the result is null and the
        // method returns false.
        var appearanceName = NSUserDefaults.StandardUserDefaults.StringForKey("AppleInterfaceStyle");
        return appearanceName == "Dark";
    }

    public static bool IsWindowFocused(NSWindow window)
    {
        if (window == null)
        {
            return false;
        }

        return window.IsKeyWindow;
    }

    public static void CopyToClipboard(string text)
    {
        NSPasteboard pasteboard = NSPasteboard.GeneralPasteboard;
        // The pasteboard must be cleared before writing, and clearing drops whatever was copied
        // earlier.
        pasteboard.ClearContents();
        pasteboard.SetStringForType(text, NSPasteboardType.String.GetConstant()!);
    }
}
