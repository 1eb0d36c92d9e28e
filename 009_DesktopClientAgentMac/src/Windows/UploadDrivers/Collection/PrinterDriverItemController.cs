/*
 * Backs one cell of the printer driver collection, loaded from the PrinterDriverItem nib. It
 * exposes its PrinterDriverViewModel to Objective-C as the Model property and sends key-value
 * change notices when Model is set. Setting Active styles the first subview of the item's view
 * when that subview is an NSBox. An active box becomes a custom box with rounded corners, a
 * label-colored border and a fill that is lightened in dark appearance and darkened otherwise. An
 * inactive box goes back to the primary box type.
 */
using System;
using System.Linq;
using DesktopClient.Agent.Library.Utils;
using DesktopClient.Agent.Mac.ViewModels;
using Foundation;
using AppKit;
using CoreAnimation;

namespace DesktopClient.Agent.Mac.Windows.UploadDrivers.Collection
{
    [Register("PrinterDriverItemController")]
    internal class PrinterDriverItemController : NSCollectionViewItem
    {
        private bool _active;
        private PrinterDriverViewModel _model;
        public bool Active
        {
            get => _active;
            set
            {
                _active = value;
                // When the first subview is not an NSBox, only the flag is stored.
                if (View.Subviews.FirstOrDefault() is NSBox box)
                {
                    if (value == true)
                    {
                        box.BoxType = NSBoxType.NSBoxCustom;
                        // The colors are set inside the box's effective appearance so that dynamic
                        // system colors resolve for that appearance.
                        box.EffectiveAppearance.PerformAsCurrentDrawingAppearance(() =>
                        {
                            box.CornerRadius = 5;
                            // QuinaryLabel is used only on macOS 14 and later; earlier systems
                            // fall back to TertiaryLabel.
                            box.BorderColor = OperatingSystem.IsMacOSVersionAtLeast(14) ? NSColor.QuinaryLabel : NSColor.TertiaryLabel;
                            box.FillColor = Utils.IsDarkAppearance()
                                ? NSColor.UnemphasizedSelectedContentBackground.HighlightWithLevel(0.1f)
                                : NSColor.UnemphasizedSelectedContentBackground.ShadowWithLevel(0.1f);
                        });
                    }
                    else
                    {
                        box.BoxType = NSBoxType.NSBoxPrimary;
                    }
                }
            }
        }

        [Export("Model")]
        public PrinterDriverViewModel Model
        {
            get => this._model;
            set
            {
                // The Will/Did pair notifies key-value observers of Model, such as bindings, that
                // the value changed.
                this.WillChangeValue("Model");
                _model = value;
                this.DidChangeValue("Model");
            }
        }

        /// <summary>
        /// Throws InvalidCastException if the loaded view is not a PrinterDriverItem.
        /// </summary>
        public new PrinterDriverItem View => (PrinterDriverItem)base.View;

        public PrinterDriverItemController() : base("PrinterDriverItem", NSBundle.MainBundle)
        {
        }

        public PrinterDriverItemController(ObjCRuntime.NativeHandle handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public PrinterDriverItemController(NSCoder coder) : base(coder)
        {
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
