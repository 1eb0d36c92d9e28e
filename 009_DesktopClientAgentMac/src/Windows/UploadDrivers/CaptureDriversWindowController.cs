/*
 * Controls the window that lists printer drivers with their presets and starts capturing through
 * the view model when the upload button is clicked. After the nib loads, it binds the dimming
 * overlay to the model's progress text and waits for the model to load drivers. It then fills the
 * collection view and selects the first driver. Selecting a driver, first here and then through
 * CollectionViewDelegate, sets Model.ActivePrinter and rebuilds both preset tables from that
 * printer's presets. Close requests raised by the model close the window.
 */
using AppKit;
using DesktopClient.Agent.Mac.UiControls;
using DesktopClient.Agent.Mac.ViewModels;
using DesktopClient.Agent.Mac.Windows.UploadDrivers.Collection;
using DesktopClient.Agent.Mac.Windows.UploadDrivers.Tables;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Providers;
using Foundation;
using Microsoft.Extensions.Options;
using PrinterDriverCore.MacOs;

namespace DesktopClient.Agent.Mac.Windows.UploadDrivers;

[Register ("CaptureDriversWindowController")]
class CaptureDriversWindowController : WindowController<CaptureDriversViewModel>
{
    public override string WindowTitle { get; }

    /// <summary>
    /// Typed view of the base window; the cast assumes the nib's window is a CaptureDriversWindow.
    /// </summary>
    public new CaptureDriversWindow Window => (CaptureDriversWindow) base.Window;

    public CaptureDriversWindowController(IOptions<AppOptions> appOptions, ITranslationProvider translationProvider, CaptureDriversViewModel model) : base("CaptureDriversWindow", model!)
    {
        // Gives the view model a reference back to this controller.
        Model.Window = this;
        Model.CloseRequested += OnCloseRequested;
        // Set here, before the nib loads, because the base WindowDidLoad copies WindowTitle into
        // the window's title.
        WindowTitle = translationProvider.GetTranslation("CaptureDriversWindow.Title")!;
    }

    private void OnCloseRequested(object? sender, EventArgs e)
    {
        Close();
    }

    [Action("UploadButtonClicked:")]
    void UploadButtonClicked(NSObject sender)
    {
        Model.CapturePrinters();
    }

    [Outlet]
    private NSTableView CustomPresetsTableView { get; set; } = null!;

    [Outlet]
    private DimmingBox DimmingBox { get; set; } = null!;

    [Outlet]
    private NSTableView JobPresetsTableView { get; set; } = null!;

    [Outlet]
    NSCollectionView PrinterDriversCollectionView { get; set; } = null!;

    public override async void WindowDidLoad()
    {
        base.WindowDidLoad();

        // Bound before the await, so the overlay can show progress text while InitializeAsync
        // runs.
        DimmingBox.Bind("ProgressTitle", Model, "self.ProgressLabel", null);

        await Model.InitializeAsync();

        // With no drivers, the collection and both tables stay unconfigured; this guard also keeps
        // the GetItem(0) calls below from running on an empty collection.
        if ((Model.PrinterDrivers?.Count ?? 0) == 0)
        {
            return;
        }

        InitializeCollection();
    }

    private void InitializeCollection()
    {
        PrinterDriversCollectionView.RegisterClassForItem(typeof(PrinterDriverItemController), "PrinterDriverCell");
        // Created only for its effect on the collection view; the reference itself is discarded.
        _ = new PrintersCollectionDataSource(this.PrinterDriversCollectionView, Model.PrinterDrivers!, null);

        // set the delegate to handle remaining functions of protocol
        this.PrinterDriversCollectionView.Delegate = new CollectionViewDelegate(OnActivePrinterChanged);
        ((NSCollectionViewGridLayout)PrinterDriversCollectionView.CollectionViewLayout).MinimumLineSpacing = 8;

        // initially highlight the first item
        PrinterDriversCollectionView.SelectionIndexPaths = new NSSet<NSObject>(NSIndexPath.FromItemSection(0, 0));
        // Setting SelectionIndexPaths in code does not call the delegate, so the model's active
        // printer and the item's highlight are set by hand here.
        Model.ActivePrinter = ((PrinterDriverItemController)PrinterDriversCollectionView.GetItem(0)).Model;
        ((PrinterDriverItemController)PrinterDriversCollectionView.GetItem(0)).Active = true;

        UpdateTables();
    }

    /// <summary>
    /// Callback handed to CollectionViewDelegate; it runs on each user selection.
    /// </summary>
    private void OnActivePrinterChanged(PrinterDriverViewModel selectedPrinter)
    {
        Model.ActivePrinter = selectedPrinter;
        UpdateTables();
    }

    private void UpdateTables()
    {
        // Both queries are deferred, so the data sources read Presets again each time they count
        // or fetch rows.
        var jobPresets = Model.ActivePrinter.Presets.Where(preset => preset.PresetType == PresetType.Job);
        var customPresets = Model.ActivePrinter.Presets.Where(preset => preset.PresetType == PresetType.Custom);

        // Each table gets a new data source and delegate on every selection, replacing those built
        // for the previous printer.
        var jobPresetDataSource = new PresetDataSource(jobPresets);
        var jobPresetsTableDelegate = new PresetsTableDelegate(jobPresetDataSource);
        JobPresetsTableView.DataSource = jobPresetDataSource;
        JobPresetsTableView.Delegate = jobPresetsTableDelegate;
        CustomPresetsTableView.BackgroundColor = NSColor.Clear;
        JobPresetsTableView.BackgroundColor = NSColor.Clear;

        var customPresetDataSouce = new PresetDataSource(customPresets);
        var customPresetsTableDelegate = new PresetsTableDelegate(customPresetDataSouce);
        CustomPresetsTableView.DataSource = customPresetDataSouce;
        CustomPresetsTableView.Delegate = customPresetsTableDelegate;

        // Height of table view is limited (hard coded) to show 8 rows maximally
        // https://forums.xamarin.com/discussion/96117/equalto-autolayout-dynamically-resizing-table-view-not-working-well
        var jobPresets_constraints = JobPresetsTableView.EnclosingScrollView!.GetConstraintsAffectingLayout(NSLayoutConstraintOrientation.Vertical);
        // Vertical constraints from the nib or a previous call are removed first, so the new
        // height constraint is the only one and does not conflict.
        JobPresetsTableView.EnclosingScrollView.RemoveConstraints(jobPresets_constraints);
        var customPresets_constraints = CustomPresetsTableView.EnclosingScrollView!.GetConstraintsAffectingLayout(NSLayoutConstraintOrientation.Vertical);
        CustomPresetsTableView.EnclosingScrollView.RemoveConstraints(customPresets_constraints);
        // The height is (row height + 10) per row, capped at 200 points: with a row height of 17,
        // 4 rows give 108, while 12 rows would give 324 and are clamped to 200.
        JobPresetsTableView.EnclosingScrollView.HeightAnchor.ConstraintEqualTo(Math.Min((JobPresetsTableView.RowHeight + 10) * JobPresetsTableView.RowCount, 200)).Active = true;
        CustomPresetsTableView.EnclosingScrollView.HeightAnchor.ConstraintEqualTo(Math.Min((CustomPresetsTableView.RowHeight + 10) * CustomPresetsTableView.RowCount, 200)).Active = true;
    }

    /// <summary>
    /// Disposes each outlet that is still set and clears it, so a second call does nothing.
    /// </summary>
    void ReleaseDesignerOutlets()
    {
        if (CustomPresetsTableView != null)
        {
            CustomPresetsTableView.Dispose();
            CustomPresetsTableView = null!;
        }

        if (JobPresetsTableView != null)
        {
            JobPresetsTableView.Dispose();
            JobPresetsTableView = null!;
        }

        if (PrinterDriversCollectionView != null)
        {
            PrinterDriversCollectionView.Dispose();
            PrinterDriversCollectionView = null!;
        }

        if (DimmingBox != null)
        {
            DimmingBox.Dispose();
            DimmingBox = null!;
        }
    }
}
