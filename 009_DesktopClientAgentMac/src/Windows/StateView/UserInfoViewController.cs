/*
 * Drives the agent's status popover, which shows login info, account balances, running operations,
 * a configurable link and a menu of support actions. The constructor receives the state and menu
 * view models and the options, and it relays the state model's window-activation requests as this
 * controller's own event. Once the nib is loaded, ViewDidLoad wires the views: a
 * BalanceViewController fills the accounts table, the three boxes get layers styled for the
 * current theme and are restyled when the theme changes, and the operations list's dynamic-height
 * layout drives a height constraint. Appearing and disappearing are reported to the state model.
 * Menu actions run the context-menu commands or open log files.
 */
using System.ComponentModel;
using System.Diagnostics;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Storage;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Mac.Control;
using DesktopClient.Agent.Mac.UiControls;
using DesktopClient.Agent.Mac.ViewModels;
using DesktopClient.Agent.Mac.Windows.StateView.RunningOperations;
using DesktopClient.Agent.Mac.Windows.Tables;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Providers;
using Foundation;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using StateViewModel = DesktopClient.Agent.Mac.ViewModels.StateViewModel;
using ContextMenuViewModel = DesktopClient.Agent.Mac.ViewModels.ContextMenuViewModel;

namespace DesktopClient.Agent.Mac.Windows.StateView;

[Register("UserInfoViewController")]
internal class UserInfoViewController : NSPopoverViewController<StateViewModel>
{
    private readonly AppOptions _appOptions;
    private readonly StorageOptions _storageOptions;
    private readonly LogsExporter _logsExporter;
    private readonly ILogger _logger;
    private readonly ThemeProvider _themeProvider;
    /// <summary>
    /// Created in ViewDidLoad and disposed together with the controller.
    /// </summary>
    private BalanceViewController _balanceTable = default!;
    /// <summary>
    /// Height of the scroll view around the operations list. It starts at 0 and follows the content
    /// height the layout reports.
    /// </summary>
    private NSLayoutConstraint _runningOperationBoxHeightConstraint = default!;

    #region ViewElements
    [Outlet]
    private NSBox AccountsDetailsBox { get; set; } = default!;

    [Outlet]
    private NSScrollView AccountsScrollView { get; set; } = default!;

    [Outlet]
    private NSTableView AccountTable { get; set; } = default!;

    [Outlet]
    private NSTextField CustomLink { get; set; } = default!;

    [Outlet]
    private NSMenuItem HelpMenuItem { get; set; } = default!;

    [Outlet]
    private NSBox LoginInfoBox { get; set; } = default!;

    [Outlet]
    private NSBox OperationRunningBox { get; set; } = default!;

    [Outlet]
    private NSCollectionView RunningOperationsCollectionView { get; set; } = default!;
    #endregion

    private readonly NSShadow _lightThemeShadow;
    private readonly NSShadow _darkThemeShadow;

    /// <summary>
    /// Raised each time the state model requests window activation, with this controller as the
    /// sender.
    /// </summary>
    public event EventHandler? WindowActivationRequested;

    [ExportExtended("ContextMenuViewModel")]
    public ContextMenuViewModel ContextMenuViewModel { get; }

    public UserInfoViewController(IntPtr handle) : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public UserInfoViewController(NSCoder coder) : base(coder)
    {
    }

    public UserInfoViewController(
        ILogger<UserInfoViewController> logger,
        IOptions<AppOptions> appOptions,
        IOptions<StorageOptions> storageOptions,
        StateViewModel stateViewModel,
        ContextMenuViewModel contextMenuViewModel,
        ITranslationProvider translationProvider,
        LogsExporter logsExporter,
        ThemeProvider themeProvider
    )
        : base("UserInfoView", NSBundle.MainBundle)
    {
        Model = stateViewModel;
        ContextMenuViewModel = contextMenuViewModel;
        _logger = logger;
        _appOptions = appOptions.Value;
        _storageOptions = storageOptions.Value;
        _logsExporter = logsExporter;
        _themeProvider = themeProvider;

        // Relays the model's request so the owner of this controller can bring the window forward.
        Model.WindowActivationRequested += OnWindowActivationRequested;

        // Light theme: gray shadow offset down and to the right with a wide blur.
        _lightThemeShadow = new NSShadow()
        {
            ShadowColor = NSColor.SystemGray,
            ShadowOffset = new CGSize(2, -2),
            ShadowBlurRadius = 20,
        };
        // Fully transparent color, so boxes in the dark theme show no shadow and rely on their
        // border instead.
        _darkThemeShadow = new NSShadow()
        {
            ShadowColor = NSColor.White.ColorWithAlphaComponent(0),
        };
    }

    /// <summary>
    /// Re-raises model changes as Key-Value Observing notifications on the main thread. A null
    /// property name means everything changed, so every public property of this controller is
    /// notified.
    /// </summary>
    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        InvokeOnMainThread(() =>
        {
            if(e.PropertyName is null)
            {
                foreach(var prop in GetType().GetProperties())
                {

                    DidChangeValue(prop.Name);
                }
                return;
            }
            DidChangeValue(e.PropertyName);
        });
    }

    /// <summary>
    /// Counterpart of OnPropertyChanged that sends the will-change notifications, which must come
    /// before the matching did-change ones.
    /// </summary>
    private void OnPropertyChanging(object? sender, PropertyChangingEventArgs e)
    {
        InvokeOnMainThread(() =>
        {
            if(e.PropertyName is null)
            {
                foreach(var prop in GetType().GetProperties())
                {

                    WillChangeValue(prop.Name);
                }
                return;
            }
            WillChangeValue(e.PropertyName);
        });
    }

    public override void AwakeFromNib()
    {
        base.AwakeFromNib();
        // Disables clipping of content outside of the scroll view. Ensures the balance accounts are not cut off.
        AccountsScrollView.Layer = new CALayer();
        AccountsScrollView.Layer.BorderWidth = 0;
    }

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();


        // Task.Run followed by InvokeOnMainThread delays bringing the window to the front until a
        // later main-thread pass, after this callback has returned. If the view has no window at
        // that point, nothing happens.
        _ = Task.Run(() =>
        {
            InvokeOnMainThread(() =>
            {
                View.Window?.MakeKeyAndOrderFront(this);
            });
        });
    }

    public override async void ViewDidAppear()
    {
        base.ViewDidAppear();
        // The base call runs first, and the model's activation work then continues after the view
        // is shown.
        await Model.WindowActivated();
    }

    public override void ViewDidDisappear()
    {
        base.ViewDidDisappear();
        // Pairs with ViewDidAppear so the model knows when the popover has closed.
        Model.WindowDeactivated();
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        // Subscribed here and removed again in Dispose.
        Model.CustomLinkChanged += OnLinkUpdated;

        _balanceTable = new BalanceViewController(AccountTable, AccountsDetailsBox, Model);

        // The layers must exist before DrawShadow runs, because it writes to each box's Layer.
        InitializeLayerForView(AccountsDetailsBox);
        InitializeLayerForView(LoginInfoBox);
        InitializeLayerForView(OperationRunningBox);
        // Static initial setup of shadows.
        DrawShadow();
        // Later theme switches restyle the same three boxes.
        _themeProvider.ThemeChanged += OnThemeChanged;

        InitializeRunningOperationCollectionView();
        UpdateLink();
    }

    private void OnWindowActivationRequested(object? sender, EventArgs e)
    {
        WindowActivationRequested?.Invoke(this, e);
    }

    private void InitializeRunningOperationCollectionView()
    {
        RunningOperationsCollectionView.RegisterClassForItem(typeof(OperationItemController), "ItemCell");
        // Starts at 0 so an empty list takes no space until the layout reports a height.
        _runningOperationBoxHeightConstraint = RunningOperationsCollectionView.EnclosingScrollView.HeightAnchor.ConstraintEqualTo(0);
        _runningOperationBoxHeightConstraint.Active = true;
        // The data source serves OperationItemController items bound to OperationViewModel for the
        // model's RunningOperations.
        var runningOperationsDataSource = new DynamicSizeCollectionViewDataSource<OperationItemController, OperationViewModel>(RunningOperationsCollectionView, Model.RunningOperations);
        RunningOperationsCollectionView.DataSource = runningOperationsDataSource;
        // The width of 290 matches the item width that OperationItemController measures against.
        var layout = new DynamicHeightCollectionViewLayout<OperationItemController, OperationViewModel>(runningOperationsDataSource,new CGSize(290,16));
        RunningOperationsCollectionView.CollectionViewLayout = layout;
        layout.DynamicHeightChanged += OnDynamicHeightCollectionViewLayoutChanged;
    }

    private void OnDynamicHeightCollectionViewLayoutChanged(object? sender, nfloat e)
    {
        // The layout's new content height becomes the scroll view's height, so the box grows and
        // shrinks with the operations list.
        _runningOperationBoxHeightConstraint.Constant = e;
        _runningOperationBoxHeightConstraint.Active = true;
    }

    private void InitializeLayerForView(NSView view)
    {
        view.WantsLayer = true;
        view.Layer.Opaque = true;
        view.Layer.ShadowRadius = 8;
        // Rounded corners and an initial border; UpdateLayerForView later sets the border per
        // theme.
        view.Layer.CornerRadius = 8;

        view.Layer.BorderWidth = 1;
    }

    private void OnThemeChanged(object? sender, ThemeChangedEventArgs e)
    {
        DrawShadow();
    }

    private void DrawShadow()
    {
        UpdateLayerForView(LoginInfoBox);
        UpdateLayerForView(AccountsDetailsBox);
        UpdateLayerForView(OperationRunningBox);
    }

    private void UpdateLayerForView(NSView view)
    {
        // System colors turn into concrete CGColor values only under a drawing appearance, so the
        // view's effective appearance selects the light or dark variant.
        view.EffectiveAppearance.PerformAsCurrentDrawingAppearance(() =>
        {
            if(_themeProvider.GetTheme() == Theme.Dark)
            {
                // Dark theme: a faint gray border on a clear background, with no visible shadow.
                view.Shadow = _darkThemeShadow;

                view.Layer.BorderColor = new CGColor(NSColor.SystemGray.CGColor, 0.4f);
                view.Layer.BorderWidth = 1;
                view.Layer.BackgroundColor = NSColor.Clear.CGColor;
            }
            else
            {
                // Light theme: a translucent white fill with the gray shadow and no border.
                view.Shadow = _lightThemeShadow;
                view.Layer.BorderColor = new CGColor(NSColor.White.CGColor, 0.4f);
                view.Layer.BackgroundColor = new CGColor(NSColor.White.CGColor, 0.4f);
                view.Layer.BorderWidth = 0;
            }
        });
    }

    private void OnLinkUpdated(object? sender, EventArgs e)
    {
        UpdateLink();
    }

    private void UpdateLink()
    {
        // A null link hides the label entirely.
        if(Model.CustomLink is not null)
        {
            CustomLink.StringValue = Model.CustomLink.Title;
            CustomLink.AttributedStringValue = new NSAttributedString(CustomLink.StringValue,
                new NSStringAttributes() { ForegroundColor = NSColor.SystemBlue });
            // The handler reads Model.CustomLink at click time, so it opens whatever link is
            // current then.
            CustomLink.AddGestureRecognizer(new NSClickGestureRecognizer(obj =>
            {
                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(Model.CustomLink.Uri.ToString()));
            }));
            CustomLink.Hidden = false;
        }
        else
        {
            CustomLink.Hidden = true;
        }
    }

    protected override void Dispose(bool disposing)
    {
        // _balanceTable is still null if ViewDidLoad never ran.
        _balanceTable?.Dispose();
        Model.CustomLinkChanged -= OnLinkUpdated;
        base.Dispose(disposing);
    }


    [Action("AboutClicked:")]
    private void AboutClicked(NSObject sender)
    {
        // Each menu action checks CanExecute first, so a command that is currently disabled is
        // silently ignored.
        if(ContextMenuViewModel.AboutCommand.CanExecute(null))
        {
            ContextMenuViewModel.AboutCommand.Execute(null);
        }
    }

    [Action("CaptureDriversClicked:")]
    private void CaptureDriversClicked(NSObject sender)
    {
        if(ContextMenuViewModel.CaptureDriversCommand.CanExecute(null))
        {
            ContextMenuViewModel.CaptureDriversCommand.Execute(null);
        }
    }

    [Action("CollectLogsClicked:")]
    private void CollectLogsClicked(NSMenuItem sender)
    {
        if(ContextMenuViewModel.CollectLogsCommand.CanExecute(null))
        {
            ContextMenuViewModel.CollectLogsCommand.Execute(null);
        }
    }

    [Action("GeneratePinClicked:")]
    private void GeneratePinClicked(NSObject sender)
    {
        if(ContextMenuViewModel.GeneratePinCommand.CanExecute(null))
        {
            ContextMenuViewModel.GeneratePinCommand.Execute(null);
        }
    }

    [Action("HelpClicked:")]
    private void HelpClicked(NSObject sender)
    {
        if(ContextMenuViewModel.HelpCommand.CanExecute(null))
        {
            ContextMenuViewModel.HelpCommand.Execute(null);
        }
    }

    [Action("OpenAgentLogClicked:")]
    private void OpenAgentLogClicked(NSMenuItem sender)
    {
        // Picks the most recently written file in the user log folder. First requires the folder
        // to exist and to hold at least one file.
        var fileInfo = new DirectoryInfo(_storageOptions.UserApplicationLogFolder).GetFiles()
            .OrderByDescending(x => x.LastWriteTime)
            .First();

        // Opens the file URL with the default application for its type.
        NSWorkspace.SharedWorkspace.OpenUrl(new Uri(fileInfo.FullName));
    }

    [Action("OpenServiceLogClicked:")]
    private void OpenServiceLogClicked(NSMenuItem sender)
    {
        // Only files whose names contain "service" are considered; if none match, nothing is opened.
        var directory = new DirectoryInfo(_storageOptions.DataApplicationLogFolder);
        // A missing folder ends the action without opening anything.
        if(!directory.Exists)
            return;
        var fileInfo = directory.GetFiles("*service*")
            .OrderByDescending(x => x.LastWriteTime)
            .FirstOrDefault();
        if(fileInfo is null)
            return;

        NSWorkspace.SharedWorkspace.OpenUrl(new Uri(fileInfo.FullName));
    }

    [Action("QuitClicked:")]
    private void QuitClicked(NSObject sender)
    {
        // If the termination request cannot be delivered, the process is killed directly.
        if(!NSRunningApplication.CurrentApplication.Terminate())
            Process.GetCurrentProcess().Kill();
    }

    [Action("RefreshClientConfigurationClicked:")]
    private void RefreshClientConfigurationClicked(NSObject sender)
    {
        if(ContextMenuViewModel.RefreshClientConfigurationCommand.CanExecute(null))
        {
            ContextMenuViewModel.RefreshClientConfigurationCommand.Execute(null);
        }
    }

    [Action("UpdatePrintersClicked:")]
    private void UpdatePrintersClicked(NSObject sender)
    {
        if(ContextMenuViewModel.UpdatePrintersCommand.CanExecute(null))
        {
            ContextMenuViewModel.UpdatePrintersCommand.Execute(null);
        }
    }

    /// <summary>
    /// Disposes each designer outlet and sets it to null.
    /// </summary>
    void ReleaseDesignerOutlets()
    {
        if(AccountsDetailsBox is not null)
        {
            AccountsDetailsBox.Dispose();
            AccountsDetailsBox = null!;
        }

        if(AccountsScrollView is not null)
        {
            AccountsScrollView.Dispose();
            AccountsScrollView = null!;
        }

        if(AccountTable is not null)
        {
            AccountTable.Dispose();
            AccountTable = null!;
        }

        if(CustomLink is not null)
        {
            CustomLink.Dispose();
            CustomLink = null!;
        }

        if(HelpMenuItem is not null)
        {
            HelpMenuItem.Dispose();
            HelpMenuItem = null!;
        }

        if(LoginInfoBox is not null)
        {
            LoginInfoBox.Dispose();
            LoginInfoBox = null!;
        }

        if(OperationRunningBox is not null)
        {
            OperationRunningBox.Dispose();
            OperationRunningBox = null!;
        }

        if(RunningOperationsCollectionView is not null)
        {
            RunningOperationsCollectionView.Dispose();
            RunningOperationsCollectionView = null!;
        }
    }
}
