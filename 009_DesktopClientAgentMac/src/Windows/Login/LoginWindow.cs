/*
 * Defines the AppKit login window that the nib loads under its registered Objective-C class name.
 * It keeps three designer outlets (a progress indicator, a pop-up button and a stack view) and a
 * cancel action that closes the window. ReleaseDesignerOutlets disposes each outlet that is set
 * and then clears it.
 */
using AppKit;
using DesktopClient.Agent.Mac.ViewModels;
using Foundation;
using System;

namespace DesktopClient.Agent.Mac.Windows.Login
{
    [Register(nameof(LoginWindow))]
    public class LoginWindow : NSWindow
    {
        /// <summary>
        /// The runtime uses this constructor to wrap a native window that already exists.
        /// </summary>
        public LoginWindow(IntPtr handle) : base(handle)
        {
        }

        public LoginWindow()
        {
        }

        /// <summary>
        /// Nib loading calls this constructor through the exported initWithCoder: selector.
        /// </summary>
        [Export("initWithCoder:")]
        public LoginWindow(NSCoder coder) : base(coder)
        {

        }

        [Outlet]
        private NSProgressIndicator OperationInProgress { get; set; }

        [Outlet]
        private NSPopUpButton RememberMeCmb { get; set; }

        [Outlet]
        private NSStackView RememberMeStackView { get; set; }

        [Action("CancelClicked:")]
        private void CancelClicked(NSObject sender)
        {
            Close();
        }

        private void ReleaseDesignerOutlets()
        {
            if (OperationInProgress is not null)
            {
                OperationInProgress.Dispose();
                OperationInProgress = null;
            }
            if (RememberMeCmb is not null)
            {
                RememberMeCmb.Dispose();
                RememberMeCmb = null;
            }
            if (RememberMeStackView is not null)
            {
                RememberMeStackView.Dispose();
                RememberMeStackView = null;
            }
        }
    }
}
