// Stand-in of the macOS host (AppKit/Foundation):
// view-based NSTableView / NSOutlineView with their data sources and delegates. The rows are
// what the data source gives (for an outline view, the expanded items), drawn through the
// delegate's GetViewForItem / GetView whenever the main loop shows or ticks them.
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
	public class NSTableColumn : NSObject
	{
		public NSTableColumn() { }

		public string Title { get; set; } = "";
		public string Identifier { get; set; } = "";
	}

	public class NSTableCellView : NSView
	{
		public NSTableCellView() { }

		public NSTextField TextField { get; set; }
		public NSImageView ImageView { get; set; }
	}

	public class NSTableViewDataSource : NSObject
	{
		public virtual nint GetRowCount(NSTableView tableView) => 0;
	}

	public class NSTableViewDelegate : NSObject
	{
		public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
	}

	public class NSOutlineViewDataSource : NSObject
	{
		public virtual nint GetChildrenCount(NSOutlineView outlineView, NSObject item) => 0;
		public virtual NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item) => null;
		public virtual bool ItemExpandable(NSOutlineView outlineView, NSObject item) => false;
	}

	public class NSOutlineViewDelegate : NSObject
	{
		public virtual NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;
		public virtual bool ShouldSelectItem(NSOutlineView outlineView, NSObject item) => true;
	}

	public class NSTableView : NSControl
	{
		internal readonly List<NSTableColumn> columns = new List<NSTableColumn>();
		nint selectedRow = -1;

		public NSTableView() { }
		protected internal NSTableView(IntPtr handle) : base(handle) { }

		public NSTableViewDataSource DataSource { get; set; }
		public NSTableViewDelegate Delegate { get; set; }

		public nint SelectedRow => selectedRow < RowTotal() ? selectedRow : -1;

		public NSTableColumn[] TableColumns() => columns.ToArray();

		public void AddColumn(NSTableColumn tableColumn)
		{
			columns.Add(tableColumn);
		}

		// Views are drawn afresh from the delegate whenever they are needed, so there is nothing to reload.
		public void ReloadData() { }

		public void ScrollRowToVisible(nint row) { }

		// No prototype cell views are kept: callers create their views.
		public NSView MakeView(string identifier, NSObject owner) => null;

		public void SelectRow(nint row, bool byExtendingSelection) => selectedRow = row;

		internal virtual int RowTotal() => DataSource == null ? 0 : (int)DataSource.GetRowCount(this);
		internal virtual NSView RowView(NSTableColumn column, int row) => Delegate?.GetViewForItem(this, column, row);
		internal virtual int RowLevel(int row) => 0;
		internal virtual bool RowSelectable(int row) => true;
	}

	public class NSOutlineView : NSTableView
	{
		readonly HashSet<NSObject> expanded = new HashSet<NSObject>(ReferenceEqualityComparer.Instance);

		public NSOutlineView() { }
		protected internal NSOutlineView(IntPtr handle) : base(handle) { }

		public new NSOutlineViewDataSource DataSource { get; set; }
		public new NSOutlineViewDelegate Delegate { get; set; }

		// A null item stands for every item under the root.
		public void ExpandItem(NSObject item, bool expandChildren)
		{
			if (DataSource == null)
				return;
			if (item == null)
			{
				nint n = DataSource.GetChildrenCount(this, null);
				for (nint i = 0; i < n; i++)
					ExpandItem(DataSource.GetChild(this, i, null), expandChildren);
				return;
			}
			if (!DataSource.ItemExpandable(this, item) || (expanded.Contains(item) && !expandChildren))
				return;
			expanded.Add(item);
			if (expandChildren)
			{
				nint n = DataSource.GetChildrenCount(this, item);
				for (nint i = 0; i < n; i++)
					ExpandItem(DataSource.GetChild(this, i, item), true);
			}
		}

		// The visible rows: the root's children, and the children of each expanded item, depth first.
		internal List<(NSObject item, int level)> Rows()
		{
			var rows = new List<(NSObject, int)>();
			if (DataSource != null)
				Walk(null, 0, rows);
			return rows;
		}

		void Walk(NSObject parent, int level, List<(NSObject, int)> rows)
		{
			if (level > 64)
				return;
			nint n = DataSource.GetChildrenCount(this, parent);
			for (nint i = 0; i < n; i++)
			{
				NSObject child = DataSource.GetChild(this, i, parent);
				rows.Add((child, level));
				if (child != null && expanded.Contains(child) && DataSource.ItemExpandable(this, child))
					Walk(child, level + 1, rows);
			}
		}

		internal override int RowTotal() => Rows().Count;
		internal override NSView RowView(NSTableColumn column, int row) => Delegate?.GetView(this, column, Rows()[row].item);
		internal override int RowLevel(int row) => Rows()[row].level;
		internal override bool RowSelectable(int row) => Delegate == null || Delegate.ShouldSelectItem(this, Rows()[row].item);
	}
}
