/*
 * Reports the row count of a table as the size of Paths; PathTableDelegate reads the same list by
 * row index.
 */
using System;
using AppKit;
using Foundation;
using System.Collections.Generic;

namespace IxvaNex
{
	public class PathTableDataSource : NSTableViewDataSource
	{
		public List<SelectedPath> Paths = new List<SelectedPath>();
		public PathTableDataSource()
		{
		}

		public override nint GetRowCount(NSTableView tableView)
		{
			return (nint)this.Paths.Count;
		}
	}
}
