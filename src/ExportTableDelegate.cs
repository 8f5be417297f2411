using System;
using AppKit;
using Foundation;

namespace IxvaNex
{
	/// <summary>
	/// Supplies one text-field view per cell of the export report, filled from the row held in the
	/// data source passed to the constructor.
	/// </summary>
	public class ExportTableDelegate : NSTableViewDelegate
	{
		private const string CellIdentifier = "ExportCell";
		private ExportTableDataSource DataSource;

		public ExportTableDelegate(ExportTableDataSource datasource)
		{
			this.DataSource = datasource;
		}

		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// The cast assumes every view reused under this identifier is a text field. A plain
			// cast throws otherwise.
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

			// The columns are matched by their place in the table: the first is the folder, then total,
			// exported, failed, status and the last, empty one.
			ExportTable item = DataSource.ExportList[(int)row];
			switch (Array.IndexOf(tableView.TableColumns(), tableColumn))
			{
				case 0:
					view.StringValue = item.FirstColumn;
					break;
				case 1:
					view.StringValue = item.SecondColumn;
					break;
				case 2:
					view.StringValue = item.ThirdColumn;
					break;
				case 3:
					view.StringValue = item.ForthColumn;
					break;
				case 4:
					view.StringValue = item.FifthColumn;
					break;
				default:
					view.StringValue = item.SixthColumn;
					break;
			}

			return view;
		}
	}
}
