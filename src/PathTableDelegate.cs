/*
 * Supplies one read-only text cell per row of a path table, filled from the shared
 * PathTableDataSource.
 */
using System;
using AppKit;
using Foundation;

namespace IxvaNex
{
	public class PathTableDelegate : NSTableViewDelegate
	{
		private const string CellIdentifier = "mboxPaths";
		private PathTableDataSource DataSource;

		public PathTableDelegate(PathTableDataSource datasource)
		{
			this.DataSource = datasource;
		}

		/// <summary>
		/// Reuses a view registered as "mboxPaths" when the table has one, otherwise builds a
		/// borderless label. Only the column titled "Files/Folders" has its text set from
		/// Paths[row].MBOXPath.
		/// </summary>
		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			var view = (NSTextField)tableView.MakeView(CellIdentifier, this);
			if (view == null)
			{
				view = new NSTextField();
				view.Identifier = CellIdentifier;
				view.BackgroundColor = NSColor.Clear;
				view.Bordered = false;
				view.Selectable = false;
				view.Editable = false;
			}

			if (tableColumn.Title == "Files/Folders")
				view.StringValue = DataSource.Paths[(int)row].MBOXPath;

			return view;
		}



	}
}
