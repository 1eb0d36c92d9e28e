/*
 * Defines an AppKit window registered for nib loading whose only outlet is a custom close button.
 * The OnCloseClicked action closes the window, and ReleaseDesignerOutlets disposes and clears that
 * outlet if it is set.
 */
using AppKit;
using DesktopClient.Agent.Mac.UiControls.Buttons;
using Foundation;
using System;

namespace DesktopClient.Agent.Mac.Windows.Login
{
    [Register(nameof(OAuth2Window))]
    public class OAuth2Window : NSWindow
    {
        public OAuth2Window(IntPtr handle) : base(handle)
        {
        }

        public OAuth2Window()
        {
        }

        [Export("initWithCoder:")]
        public OAuth2Window(NSCoder coder) : base(coder)
        {
        }

        [Action("OnCloseClicked:")]
        private void OnCloseClicked(NSObject sender)
        {
            Close();
        }

        /// <summary>
        /// Despite its name, this outlet holds the button itself; its click reaches OnCloseClicked
        /// through the nib's action wiring.
        /// </summary>
        [Outlet]
        private CustomButton CloseClicked { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (CloseClicked is not null)
            {
                CloseClicked.Dispose();
                CloseClicked = null;
            }
        }
    }
}
