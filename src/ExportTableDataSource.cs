/*
 * Reports the row count of a table as the size of ExportList; callers fill that public list
 * directly.
 */
using System;
using AppKit;
using Foundation;
using System.Collections.Generic;

namespace IxvaNex
{
	public class ExportTableDataSource : NSTableViewDataSource
	{
		public List<ExportTable> ExportList = new List<ExportTable>();
		public ExportTableDataSource()
		{
		}

		public override nint GetRowCount(NSTableView tableView)
		{
			return (nint)this.ExportList.Count;
		}
	}
}
