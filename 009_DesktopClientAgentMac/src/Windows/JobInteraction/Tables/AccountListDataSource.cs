/*
 * Account table data source that only binds the shared library account list source to the generic
 * list data source, with string search arguments.
 */
using Foundation;
using AppKit;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Mac.Control;
using AccountListDataSourceLibrary = DesktopClient.Agent.Library.Sources.AccountListDataSource;

namespace DesktopClient.Agent.Mac.Windows.JobInteraction.Tables
{
	public class AccountListDataSource : ListDataSource<AccountViewModel, string>
	{
		public AccountListDataSource(AccountListDataSourceLibrary dataSource)
			: base(dataSource)
		{
		}
	}
}
