/*
 * Sizes and binds one running-operation entry in a collection view. OperationItemController
 * measures the stack views in its nib to report the height an item needs at a fixed 290-point
 * width. OperationViewModel exposes a running operation's name, detail texts and optional
 * interactive command under exported keys that the item's bindings read.
 */
using AppKit;
using CoreGraphics;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Mac.Control;
using DesktopClient.Agent.Mac.ViewModels;
using Foundation;

namespace DesktopClient.Agent.Mac.Windows.StateView.RunningOperations;

[Register("OperationItemController")]
internal class OperationItemController : DynamicSizeItemController<OperationViewModel>
{
    [ExportExtended("Animate")]
    public bool Animate { get => true; }

    [Outlet]
    private NSStackView MainStackView { get; set; } = default!;

    [Outlet]
    private NSStackView TextStackView { get; set; } = default!;

    /// <summary>
    /// Total item width that sizing is measured against; the text column gets whatever the other
    /// views leave of it.
    /// </summary>
    private CGSize _defaultSize = new CGSize(290, 0);
    /// <summary>
    /// Added to the measured height; it is zero, so the result is the content height alone.
    /// </summary>
    private nfloat _borderMargin = 0;
    public OperationItemController() : base("OperationItemController", null)
    {
    }

    public OperationItemController(NSCoder coder) : base(coder)
    {
    }

    public OperationItemController(string nibNameOrNull, NSBundle nibBundleOrNull) : base(nibNameOrNull, nibBundleOrNull)
    {
    }

    protected OperationItemController(ObjCRuntime.NativeHandle handle) : base(handle)
    {
    }

    protected OperationItemController(NSObjectFlag t) : base(t)
    {
    }

    public override CGSize DesiredSize()
    {
        // Hidden rows take no space in a stack view, so they are left out of both the gap count
        // and the height sum.
        var visibleRows = TextStackView.Subviews.Where(view => !view.Hidden);

        // One gap between each pair of visible rows, e.g. three rows with spacing 4 add 2 * 4 = 8.
        nfloat totalHeight = TextStackView.Spacing * (visibleRows.Count() - 1);

        // All visible views beside the text column, whose current frame widths are treated as
        // fixed.
        var fixedWidthViews = MainStackView.Subviews
            .Where(subview => !subview.Hidden && subview != TextStackView);
        double widthOfContent = fixedWidthViews
            .Sum(view => view.Frame.Width);

        // One gap per fixed view, since the text column is in the stack too: e.g. widths 20 and 30
        // with spacing 8 give 50 + 2 * 8 = 66.
        widthOfContent = widthOfContent +
                         (MainStackView.Spacing * fixedWidthViews.Count());

        // The text column gets what remains of 290, e.g. 290 - 66 = 224.
        var maxWidth = _defaultSize.Width - widthOfContent;
        var sizeToFitWidth = new CGSize(maxWidth, _defaultSize.Height);
        // Labels placed directly in the column each add their full wrapped height at the column
        // width.
        totalHeight += visibleRows
            .OfType<NSTextField>()
            .Sum(label => label.SizeThatFits(sizeToFitWidth).Height);

        // The labels of a nested stack view count as a single row, so only the tallest of them
        // adds its height.
        var secondRowSubviews = visibleRows
            .OfType<NSStackView>()
            .SelectMany(stackView => stackView.Subviews)
            .OfType<NSTextField>();

        if(secondRowSubviews.Any())
        {
            totalHeight += secondRowSubviews
                .Max(label => label.SizeThatFits(sizeToFitWidth).Height);
        }

        // The width is kept from the view's current frame; only the height is computed.
        return new CGSize(this.View.Frame.Width, totalHeight+_borderMargin);
    }

    /// <summary>
    /// Disposes both stack view outlets and clears them.
    /// </summary>
    void ReleaseDesignerOutlets()
    {
        if(TextStackView is not null)
        {
            TextStackView.Dispose();
            TextStackView = null!;
        }

        if(MainStackView is not null)
        {
            MainStackView.Dispose();
            MainStackView = null!;
        }
    }
}

/// <summary>
/// Wraps a RunningOperationViewModel and exposes its values under exported keys for item bindings.
/// </summary>
internal class OperationViewModel : ViewModel<RunningOperationViewModel>
{
    [ExportExtended("Title")]
    public string Title => BaseModel.Name;

    [ExportExtended("Detail")]
    public string Detail => BaseModel.Detail;

    [ExportExtended("DetailProgressLabel")]
    public string DetailProgressLabel => BaseModel.DetailProgressLabel;

    /// <summary>
    /// Empty when the operation offers no interactive command.
    /// </summary>
    [ExportExtended("InteractiveCommandLabel")]
    public string InteractiveCommandLabel => BaseModel.InteractiveCommand?.Title ?? string.Empty;

    [ExportExtended("InteractiveCommand")]
    public void InteractiveCommand()
    {
        // Runs the command only when one exists and CanExecute returns true; otherwise the call
        // does nothing.
        if(BaseModel.InteractiveCommand?.Command.CanExecute(null) == true)
        {
            BaseModel.InteractiveCommand?.Command.Execute(null);
        }
    }

    public OperationViewModel(RunningOperationViewModel notifyPropertyModel) : base(notifyPropertyModel)
    {
        RegisterPropertyDependency(nameof(InteractiveCommandLabel), new[] { nameof(InteractiveCommand) });
    }

    /// <summary>
    /// Factory form of the constructor.
    /// </summary>
    public static OperationViewModel Create(RunningOperationViewModel baseModel)
    {
        return new OperationViewModel(baseModel);
    }
}
