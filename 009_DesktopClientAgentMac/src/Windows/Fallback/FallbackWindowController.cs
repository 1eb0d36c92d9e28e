/*
 * Runs the fallback print window. Once the window loads, the controller hands the job to the info
 * view, builds the printer table with a callback that writes the selection into the view model,
 * and sets up the pull-print combo button with a print-now menu entry. Every button action goes
 * through a view-model command guarded by CanExecute. If the user closes the window, the job is
 * deleted; when the view model reports the interaction finished, that handler is removed first, so
 * closing then does not delete.
 */
using System;
using AppKit;
using DesktopClient.Agent.Mac.Control.CustomViews;
using DesktopClient.Agent.Mac.UiControls.Buttons;
using DesktopClient.Agent.Mac.ViewModels;
using DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;
using DesktopClient.Agent.Mac.Windows.Fallback.Tables;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Providers;
using Foundation;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Mac.Windows.Fallback
{
    [Register("FallbackWindowController")]
    internal partial class FallbackWindowController : WindowController<FallbackViewModel>
    {
        /// <summary>
        /// Kept from construction until WindowDidLoad builds the table delegate with it.
        /// </summary>
        private readonly LocalizationsPrinterViewModel _localizationsPrinterViewModel;

        public override string WindowTitle { get; }

        public FallbackWindowController(
            IOptions<AppOptions> appOptions,
            FallbackViewModel fallbackViewModel,
            LocalizationsPrinterViewModel localizationsPrinterViewModel,
            ITranslationProvider translationProvider)
            : base("FallbackWindow", fallbackViewModel)
        {
            WindowTitle = translationProvider.GetTranslation("Fallback.WindowTitle");
            _localizationsPrinterViewModel = localizationsPrinterViewModel;

            // Subscribed at construction and removed in Dispose, so the base model does not keep
            // calling into a disposed controller.
            Model.InteractionFinished += OnInteractionFinished;
        }

        private void OnInteractionFinished(object sender, EventArgs e)
        {
            // Detached before Close so the close started here does not run DeleteClicked on a job
            // the interaction has already handled.
            WindowClosed -= OnWindowClosed;
            Close();
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            // Outlets are connected only after the base load, so this and the following setup must
            // come after it.
            JobInfoView.Model = Model.Job;

            InitializePrinterTable();

            InitializePullPrintButton();

            // Attached last, so only a close after loading deletes the job.
            WindowClosed += OnWindowClosed;
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            DeleteClicked(this);
        }

        private void InitializePrinterTable()
        {
            // Wraps the shared printer source so the NSTableView can read rows from it.
            var dataSource = new PrinterListTableDataSource(Model.PrinterListDataSource);
            var tableDelegate = new PrinterListTableDelegate(
                PrintersTableView,
                _localizationsPrinterViewModel,
                dataSource,
                printer => { Model.SelectedPrinter = printer; });

            PrintersTableView.DataSource = dataSource;
            PrintersTableView.Delegate = tableDelegate;
        }
        
        private void InitializePullPrintButton()
        {
            // drop down menu: print
            var menu = new NSMenu();
            
            // Target and selector send this entry to PrintNowClicked on this controller; the
            // selector must match that action's exported name.
            var menuItemPrint = new NSMenuItem("Print now")
            {
                Target = this,
                Action = new ObjCRuntime.Selector("PrintNowClicked:"),
                ToolTip = Model.Localizations.PrintNowToolTip
            };

            menu.AddItem(menuItemPrint);

            // print button text
            PullPrintComboButton.Title = Model.Localizations.PullPrintButtonText;
            // Without a target and selector, the main part of the button would not reach
            // PullPrintClicked.
            PullPrintComboButton.Menu = menu;
            PullPrintComboButton.Target = this;
            PullPrintComboButton.ToolTip = Model.Localizations.PullPrintButtonToolTip;
            PullPrintComboButton.Action = new ObjCRuntime.Selector("PullPrintClicked:");

            // set binding to if button is enabled
            PullPrintComboButton.Bind(new NSString("Enabled"), this, "self.Model.PrintButtonEnabled", null);
        }

        partial void DeleteClicked(NSObject sender)
        {
            // Deletion happens only when the command allows it; otherwise the call does nothing.
            if (Model.DeleteJobCommand.CanExecute(null))
            {
                Model.DeleteJobCommand.Execute(null);
            }
        }

        partial void PrinterSearch(NSSearchField sender)
        {
            // Sends the field's current text on each search action.
            Model.SearchPrinters(sender.StringValue);
        }

        partial void PrintNowClicked(NSObject sender)
        {
            // Printing runs only if the command currently allows it.
            if (Model.PrintNowCommand.CanExecute(null))
            {
                Model.PrintNowCommand.Execute(null);
            }
        }

        partial void PullPrintClicked(NSObject sender)
        {
            if (Model.PullPrintNowCommand.CanExecute(null))
            {
                Model.PullPrintNowCommand.Execute(null);
            }
        }

        /// <summary>
        /// Typed access to the loaded window; the cast throws if it is not a FallbackWindow.
        /// </summary>
        public new FallbackWindow Window => (FallbackWindow)base.Window;

        protected override void Dispose(bool disposing)
        {
            // Removing the handler before disposal stops the view model from holding a reference
            // to this controller.
            Model.InteractionFinished -= OnInteractionFinished;
            base.Dispose(disposing);
        }
    }
}
