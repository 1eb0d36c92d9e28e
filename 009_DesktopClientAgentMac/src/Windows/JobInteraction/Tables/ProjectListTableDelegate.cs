/*
 * Table delegate for the project list, with favourite, name and code columns chosen by column
 * identifier. Text cells are reused through the table's view cache, while each favourite star is a
 * new button tagged with the project id. Clicking a star updates the matching project's Favorite
 * flag and passes the project to the favourite callback. Row selection goes through the callback
 * given to the base delegate.
 */
using System;
using System.Linq;
using AppKit;
using DesktopClient.Agent.Mac.Control;
using DesktopClient.Shared.RestApi.Models;
using Foundation;
using ObjCRuntime;

namespace DesktopClient.Agent.Mac.Windows.JobInteraction.Tables
{
    public class ProjectListTableDelegate : ListTableDelegate<Project, Library.Sources.ProjectSearchArguments>
    {
        /// <summary>
        /// Receives the project after its Favorite flag has been changed by a star click.
        /// </summary>
        private readonly Action<Project> _favouriteCallback;

        public ProjectListTableDelegate(NSTableView tableView, ProjectListDataSource dataSource, Action<Project> onProjectSelected, Action<Project> favouriteCallback)
            : base(tableView, dataSource, onProjectSelected, false)
        {
            _favouriteCallback = favouriteCallback;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // Every row takes its data from the same DataSource index, so the columns stay
            // aligned.
            switch (tableColumn.Identifier)
            {
                case "FavouriteColumn":
                    return DrawFavouriteBox(DataSource.Data[(int)row]);
                case "NameColumn":
                    return DrawText(tableView, DataSource.Data[(int)row].Name, NSColor.Label);
                case "CodeColumn":
                    {
                        var code = DataSource.Data[(int)row].Code;
                        // A code of exactly "0" is shown as an empty cell; any other code is shown
                        // as is.
                        return DrawText(tableView, string.Equals(code, "0") ? "" : code, NSColor.SecondaryLabel);
                    }
                default:
                    // Any column identifier other than the three handled here throws.
                    throw new ArgumentException("Invalid column");
            }
        }

        private NSStackView DrawText(NSTableView tableView, string name, NSColor textColor)
        {
            // Both text columns share the "TextCells" reuse identifier. A reused cell keeps the
            // text colour it was created with, because the colour is set only when a new field is
            // built.
            var view = (NSStackView)tableView.MakeView("TextCells", this);
            NSTextField textfield;
            if (view == null)
            {
                view = new NSStackView();
                textfield = new NSTextField
                {
                    Identifier = "TextCells",
                    BackgroundColor = NSColor.Clear,
                    TextColor = textColor,
                    Bordered = false,
                    Selectable = false,
                    Editable = false,
                    LineBreakMode = NSLineBreakMode.TruncatingTail
                };

                view.AddArrangedSubview(textfield);
            }
            else
            {
                textfield = (NSTextField)view.Subviews[0];
            }

            textfield.StringValue = name;

            return view;
        }

        private NSButton DrawFavouriteBox(Project project)
        {
            // The button's Tag carries the project id, which OnStarClicked uses to find the
            // project. The filled or empty star symbol mirrors the Favorite flag, and a hidden
            // button means no star for that project.
            return new NSButton
            {
                Action = new Selector("OnStarClicked:"),
                Target = this,
                Bordered = false,
                Hidden = !project.IsStarVisible,
                Tag = project.Id,
                State = project.Favorite ? NSCellStateValue.On : NSCellStateValue.Off,
                Image = NSImage.GetSystemSymbol((project.Favorite ? "star.fill" : "star"), null),
                ContentTintColor = NSColor.ControlAccent
            };
        }

        [Export("OnStarClicked:")]
        private void OnStarClicked(NSButton sender)
        {
            // The project is looked up by id instead of by row. If the id is no longer in the
            // list, the click is ignored.
            var project = DataSource.Data.FirstOrDefault(project => project.Id == sender.Tag);
            if (project == null)
            {
                return;
            }

            // The button has already toggled its own state, so the new state becomes the Favorite
            // flag. The image is refreshed after the callback runs.
            project.Favorite = sender.State == NSCellStateValue.On;
            _favouriteCallback(project);
            sender.Image = NSImage.GetSystemSymbol((project.Favorite ? "star.fill" : "star"), null);
        }
    }
}
