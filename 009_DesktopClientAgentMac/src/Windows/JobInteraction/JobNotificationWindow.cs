/*
 * Controller for the job interaction window, where the user picks jobs, a project and an account,
 * then deletes or prints. WindowDidLoad wires everything in order. It registers the controller on
 * the view model and subscribes to model events. It then binds the job collection view to the
 * model's job list with dynamic-height items, and binds both tables to the model's data sources
 * and delegates. Selections in the tables and the collection flow back into the view model. The
 * model's AllJobsSelected change keeps the select-all checkbox in step. When the model ends the
 * interaction, the window closes.
 */
using Foundation;
using AppKit;
using ObjCRuntime;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CoreGraphics;
using DesktopClient.Agent.Library.Sources;
using DesktopClient.Agent.Mac.Control;
using DesktopClient.Agent.Mac.Control.CustomViews;
using DesktopClient.Agent.Mac.ViewModels;
using DesktopClient.Agent.Mac.Windows.JobInteraction.Collection;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi.Models;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Mac.Windows.JobInteraction
{
	#region JobNotificationWindow

	[Register ("JobNotificationWindow")]
	public class JobNotificationWindow : NSWindow
	{
		public JobNotificationWindow (ObjCRuntime.NativeHandle handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public JobNotificationWindow(NSCoder coder) : base(coder)
		{
		}

		private void ReleaseDesignerOutlets ()
		{
		}
	}
	#endregion

	#region JobNotificationWindowController
	
	[Register ("JobNotificationWindowController")]
	internal partial class JobNotificationWindowController : WindowController<JobInteractionViewModel>
	{
		/// <summary>
		/// Total number of account and project rows that both tables may show at full height
		/// together.
		/// </summary>
		private const int MaximumVisibleItemsTotal = 10;
		/// <summary>
		/// Row count up to which a single table is sized to its content when the two together
		/// exceed the total.
		/// </summary>
		private const int MaximumVisibleItemsPerTable = 5;

		public sealed override string WindowTitle { get; }

		#region Designer
		public JobNotificationWindowController(IOptions<AppOptions> appOptions, JobInteractionViewModel jobInteractionViewModel, ITranslationProvider translationProvider)
			: base("JobNotificationWindow", jobInteractionViewModel)
		{
			// The translated title is used as a format string, with the configured brand filling
			// its placeholder.
			WindowTitle = string.Format(translationProvider.GetTranslation("JobsInteraction.WindowTitle"), appOptions.Value.Brand);
		}

		public new JobNotificationWindow Window => (JobNotificationWindow)base.Window;
		#endregion

		public override void WindowDidLoad()
		{
			base.WindowDidLoad();

			// Gives the view model a reference to this window; this runs before the events and
			// bindings below are set up.
			Model.Window = this;

			ShouldCascadeWindows = false;

			// Both handlers are removed again in Dispose.
			Model.PropertyChanged += OnPropertyChanged;
			Model.InteractionFinished += OnInteractionFinished;

			InitializeCollection();
			InitializeTables();
		}

		private void InitializeCollection()
		{
			JobsCollection.RegisterClassForItem(typeof(JobItemController), "ItemCell");

			// The data source and the layout share the same instance, so the layout can measure
			// each item controller's DesiredSize; 260 by 85 is passed as the layout's size
			// argument.
			var dataSource = new DynamicSizeCollectionViewDataSource<JobItemController, JobModel>(JobsCollection, Model.JobList);
			JobsCollection.DataSource = dataSource;
			JobsCollection.Delegate = new CollectionViewDelegate(OnSelectionChanged);
			JobsCollection.CollectionViewLayout = new DynamicHeightCollectionViewLayout<JobItemController, JobModel>(dataSource, new CGSize(260, 85));
		}

		private void InitializeTables()
		{
			ProjectTableView.DataSource = Model.ProjectListDataSource;
			var projectDelegate = new Tables.ProjectListTableDelegate(ProjectTableView, Model.ProjectListDataSource, project =>
			{
				Model.SelectedProject = project;
			}, Model.UpdateProjectCommand);
			ProjectTableView.Delegate = projectDelegate;

			var accountDataSource = Model.AccountListDataSource;
			AccountTableView.DataSource = accountDataSource;
			var accountDelegate = new Tables.AccountListTableDelegate(AccountTableView, accountDataSource, account =>
			{
				Model.SelectedAccount = account;
			});

			AccountTableView.Delegate = accountDelegate;

			// Chooses which tables are sized to their content. For example, 4 accounts and 6
			// projects (10 in total) size both tables. With 3 accounts and 12 projects, only the
			// account table is sized. With 7 accounts and 6 projects, neither table fits, so the
			// stack view splits its space equally between them.
			if (accountDataSource.Data.Count + Model.UserSession.ProjectsRepository.Projects.Count <= MaximumVisibleItemsTotal)
			{
				ResizeScrollViewWithTableView(AccountTableView);
				ResizeScrollViewWithTableView(ProjectTableView);

				// Fix for bug causing one table to be always smaller than the other one
				ProjectAccountsGridCell.Y = NSGridCellPlacement.Top;
			}
			else if (accountDataSource.Data.Count <= MaximumVisibleItemsPerTable)
			{
				ResizeScrollViewWithTableView(AccountTableView);
			}
			else if (Model.UserSession.ProjectsRepository.Projects.Count <= MaximumVisibleItemsPerTable)
			{
				ResizeScrollViewWithTableView(ProjectTableView);
			}
			else
			{
				ProjectAccountsStackView.Distribution = NSStackViewDistribution.FillEqually;
			}
		}

		private void OnInteractionFinished(object sender, EventArgs e)
		{
			Close();
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The checkbox is written only when it disagrees with the model, so a state already
			// shown is left untouched.
			if (e.PropertyName == nameof(Model.AllJobsSelected) && Model.AllJobsSelected != (SelectAllCheckbox.State == NSCellStateValue.On))
			{
				SelectAllCheckbox.State = Model.AllJobsSelected ? NSCellStateValue.On : NSCellStateValue.Off;
			}
		}

		private void OnSelectionChanged()
		{
			Model.SelectionChanged();
		}

		partial void DeleteButtonClick(NSObject sender)
		{
			Model.DeleteCommand();
		}

		partial void PrintButtonClicked(NSObject sender)
		{
			// The click handler returns at once; a thread-pool task then runs the print command
			// back on the main thread.
			Task.Run(() =>
			{
				InvokeOnMainThread(Model.PrintCommand);
			});
		}

		partial void SelectAllClicked(NSButton sender)
		{
			// Passes the checkbox's new state, which AppKit has already toggled by the time the
			// action fires.
			Model.SelectAllCommand(sender.State == NSCellStateValue.On);
		}

		protected override void Dispose(bool disposing)
		{
			// Unhooks the model events added in WindowDidLoad, so the view model no longer calls
			// into a disposed controller.
			Model.PropertyChanged -= OnPropertyChanged;
			Model.InteractionFinished -= OnInteractionFinished;

			base.Dispose(disposing);
		}

		internal static void ResizeScrollViewWithTableView(NSTableView tableView)
		{
			// The table's grandparent is checked because a scroll view holds its table inside an
			// intermediate clip view. Pinning all four edges makes the scroll view's frame follow
			// the table's size.
			if (tableView.Superview.Superview is NSScrollView scrollView)
			{
				scrollView.AddConstraints(new[]
				{
					NSLayoutConstraint.Create(scrollView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, tableView, NSLayoutAttribute.Trailing, 1, 0),
					NSLayoutConstraint.Create(scrollView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, tableView, NSLayoutAttribute.Bottom, 1, 0),
					NSLayoutConstraint.Create(scrollView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, tableView, NSLayoutAttribute.Leading, 1, 0),
					NSLayoutConstraint.Create(scrollView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, tableView, NSLayoutAttribute.Top, 1, 0)
				});
			}

			// This runs even when no scroll view is found, so the table's autoresizing mask no
			// longer produces constraints either way.
			tableView.TranslatesAutoresizingMaskIntoConstraints = false;
		}
	}
	#endregion
}
