using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using CoreGraphics;

namespace IxvaNex
{
	// The email-source list (the Xamarin.Mac "Source List" pattern): one group item, "Email Source",
	// holding a row for each provider. The storyboard sends the action SourceListViewClick: when a
	// row is chosen, and the controller reads SelectedRow through Data.ItemForRow.
	[Register("SourceListView")]
	public class SourceListView : NSOutlineView
	{
		public SourceListView(IntPtr handle) : base(handle)
		{
		}

		public SourceListDataSource Data
		{
			get { return (SourceListDataSource)this.DataSource; }
		}

		public void Initialize()
		{
			this.DataSource = new SourceListDataSource();
			this.Delegate = new SourceListDelegate();
		}

		public void AddItem(SourceListItem item)
		{
			if (Data != null)
				Data.Items.Add(item);
		}
	}

	public class SourceListItem : NSObject
	{
		private List<SourceListItem> _items = new List<SourceListItem>();

		public string Title { get; set; } = "";
		public NSImage Icon { get; set; }

		public SourceListItem(string title)
		{
			this.Title = title;
		}

		public SourceListItem(string title, string icon)
		{
			this.Title = title;
			this.Icon = NSImage.ImageNamed(icon);
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public bool HasChildren
		{
			get { return _items.Count > 0; }
		}

		public SourceListItem this[int index]
		{
			get { return _items[index]; }
		}

		public void AddItem(string title, string icon)
		{
			_items.Add(new SourceListItem(title, icon));
		}
	}

	public class SourceListDataSource : NSOutlineViewDataSource
	{
		public List<SourceListItem> Items = new List<SourceListItem>();

		public override nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
		{
			if (item == null)
				return Items.Count;
			return ((SourceListItem)item).Count;
		}

		public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
		{
			if (item == null)
				return Items[(int)childIndex];
			return ((SourceListItem)item)[(int)childIndex];
		}

		public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
		{
			return ((SourceListItem)item).HasChildren;
		}

		// With every group expanded, each group takes one row for itself and one for each of its
		// items: row 0 is the "Email Source" header and row 1 its first item.
		public SourceListItem ItemForRow(int row)
		{
			int index = 0;
			foreach (SourceListItem item in Items)
			{
				if (row == index)
					return item;
				if (row > index && row <= index + item.Count)
					return item[row - index - 1];
				index += item.Count + 1;
			}
			return null;
		}
	}

	public class SourceListDelegate : NSOutlineViewDelegate
	{
		// Only the providers can be chosen, not the group header.
		public override bool ShouldSelectItem(NSOutlineView outlineView, NSObject item)
		{
			return !((SourceListItem)item).HasChildren;
		}

		public override NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			var source = (SourceListItem)item;
			var view = new NSTableCellView();
			if (source.HasChildren)
			{
				// The group header: its title only.
				view.TextField = new NSTextField(new CGRect(5, 0, 200, 17));
			}
			else
			{
				view.ImageView = new NSImageView(new CGRect(5, 0, 16, 16));
				view.ImageView.Image = source.Icon;
				view.AddSubview(view.ImageView);
				view.TextField = new NSTextField(new CGRect(25, 0, 200, 17));
			}
			view.AddSubview(view.TextField);
			view.TextField.BackgroundColor = NSColor.Clear;
			view.TextField.Bordered = false;
			view.TextField.Editable = false;
			view.TextField.Selectable = false;
			view.TextField.StringValue = source.Title;
			return view;
		}
	}
}
