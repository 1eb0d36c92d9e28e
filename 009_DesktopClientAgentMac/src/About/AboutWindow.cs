/*
 * Declares the AppKit window class for the About screen, registered under an Objective-C name so
 * an interface archive can create it; it adds nothing beyond the base NSWindow constructors.
 */
using System.Runtime.Versioning;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace DesktopClient.Agent.Mac.About {
    [Register ("AboutWindow")]
    [SupportedOSPlatform("macos")]
    class AboutWindow : NSWindow {
        public AboutWindow ()
        {
        }

        /// <summary>
        /// Called by the Objective-C runtime when the window is unarchived from a nib or
        /// storyboard, so the archived state is restored through the base coder constructor.
        /// </summary>
        [Export ("initWithCoder:")]
        public AboutWindow (NSCoder coder) : base (coder)
        {
        }

        public AboutWindow (CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation) : base (contentRect, aStyle, bufferingType, deferCreation)
        {
        }

        public AboutWindow (CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen) : base (contentRect, aStyle, bufferingType, deferCreation, screen)
        {
        }

        protected AboutWindow (NSObjectFlag t) : base (t)
        {
        }

        protected internal AboutWindow (NativeHandle handle) : base (handle)
        {
        }

        void ReleaseDesignerOutlets ()
        {
        }
    }
}
