/*
 * Declares the registered table cell view that shows one printer, with the constructors AppKit and
 * the runtime need; model handling comes from BaseCustomView.
 */
using DesktopClient.Agent.Mac.Control.CustomViews;
using DesktopClient.Agent.Mac.ViewModels;
using Foundation;

namespace DesktopClient.Agent.Mac.Windows.Fallback {
	[Register("PrinterView")]
	public class PrinterView : BaseCustomView<PrinterViewModel>
	{
		public PrinterView()
		{
		}

		public PrinterView(NSCoder coder) : base(coder)
		{
		}

		public PrinterView(CoreGraphics.CGRect frameRect) : base(frameRect)
		{
		}

		protected PrinterView(NSObjectFlag t) : base(t)
		{
		}

		protected internal PrinterView(ObjCRuntime.NativeHandle handle) : base(handle)
		{
		}
}

}
