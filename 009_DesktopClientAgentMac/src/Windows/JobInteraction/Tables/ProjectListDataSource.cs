/*
 * Project table data source that only binds the shared library project list source to the generic
 * list data source, keyed by project search arguments.
 */
using AppKit;
using DesktopClient.Agent.Library.Sources;
using DesktopClient.Agent.Mac.Control;
using DesktopClient.Shared.RestApi.Models;
using ProjectListDataSourceLibrary = DesktopClient.Agent.Library.Sources.ProjectListDataSource;

namespace DesktopClient.Agent.Mac.Windows.JobInteraction.Tables
{
	public class ProjectListDataSource : Control.ListDataSource<Project, ProjectSearchArguments>
	{
		public ProjectListDataSource(ProjectListDataSourceLibrary dataSource)
			: base(dataSource)
		{
		}
	}
}
