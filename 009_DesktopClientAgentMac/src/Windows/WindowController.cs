using AppKit;
using Foundation;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Agent.Mac.ViewModels;

namespace DesktopClient.Agent.Mac.Windows
{
    /// <summary>
    /// Base class for windows loaded from a nib and bound to a view model. Model is exported so nib
    /// bindings can use paths such as "self.Model.X".
    /// </summary>
    abstract class WindowController<ViewModel> : NSWindowController, IWindow where ViewModel : NSObject, IViewModel
    {
        [ExportExtended("Model")]
        public ViewModel Model { get; }

        public abstract string WindowTitle { get; }

        /// <summary>
        /// Raised with the native sender. WindowClosed follows with this controller as the sender.
        /// </summary>
        public event EventHandler WindowWillClose;

        public event EventHandler WindowClosed;

        /// <summary>
        /// windowNibName must match a nib in the bundle, or Window is null when it is first
        /// accessed.
        /// </summary>
        protected WindowController(string windowNibName, ViewModel viewModel) : base(windowNibName)
        {
            Model = viewModel;
        }

        protected WindowController(ObjCRuntime.NativeHandle handle) : base(handle)
        {
            // This constructor is required if the window controller is loaded from a xib or a storyboard.
            // Do not put any initialization here, use ViewDidLoad instead.
        }

        [Export("initWithCoder:")]
        protected WindowController(NSCoder coder) : base(coder)
        {
            // This constructor is required if the window controller is loaded from a xib or a storyboard
            // Do not put any initialization here, use ViewDidLoad instead.
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            Window.Title = WindowTitle;
            // The title is set here rather than in the constructor because Window only exists once
            // the nib has loaded.
            Window.WillClose += OnWindowWillClose;
        }

        protected virtual void OnWindowWillClose(object? sender, EventArgs e)
        {
            WindowWillClose?.Invoke(sender, e);
            // WindowFactory disposes the window's lifetime scope on this event, so it must stay
            // the last thing raised here.
            WindowClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Show()
        {
            // Activating first lets the window actually come to the front when the agent app is in
            // the background.
            NSRunningApplication.CurrentApplication.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherWindows);

            Utils.MoveWindowToFront(this);
        }
    }
}
