/*
 * Builds each outline row from a Node as a checkbox, an icon and a label, and keeps checkbox
 * states consistent across the tree. A click flips the node's State. ShowAllNodes then copies that
 * value to every descendant, and ShowAllParent walks up, giving each ancestor the same value or
 * mixed (3). The view then reloads, so every row redraws its checkbox from State through
 * GetNodeState.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace IxvaNex
{
	public class Tab2TableDelegate : NSOutlineViewDelegate
	{
		private const string CellIdentifier = "ProdCell";

		private Tab2TableDataSource DataSource;

		private ViewController Controller;

		public Tab2TableDelegate()
		{
		}

		public Tab2TableDelegate(ViewController controller, Tab2TableDataSource datasource) : this()
		{
			this.Controller = controller;
			this.DataSource = datasource;
		}

		public Tab2TableDelegate(Tab2TableDataSource datasource) : this()
		{
			this.DataSource = datasource;
		}

		/// <summary>
		/// Recurses once per level, giving every descendant the same State; a node without children
		/// returns at once.
		/// </summary>
		public void ShowAllNodes(Node node, int state)
		{
			try
			{
				if (!node.IsItemGroup)
					return;
				foreach (Node mynode in node.leaf)
				{
					mynode.State = state;
					ShowAllNodes(mynode, state);
				}
			}
			catch (Exception e)
			{
				string result = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + result + " in T2TD.ShowAllNodes");
			}
		}

		/// <summary>
		/// Walks from node up to the root. An ancestor whose direct children all equal state takes
		/// state; otherwise it becomes 3. Checking one of two children sets the parent to 3, and
		/// checking the second sets it to 2. A mixed ancestor never equals state, so mixed spreads
		/// upward, which is why comparing direct children is enough.
		/// </summary>
		public void ShowAllParent(Node node, int state)
		{
			try
			{
				if (node != null)
				{
					if (node != null)
					{
						if (CheckChildCheckBoxState(node, state) == 0)
						{
							node.State = state;
						}
						else
						{
							node.State = 3;
						}
						ShowAllParent(node.Parent, state);
					}
				}
			}
			catch (Exception e)
			{
				string result = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + result + " in T2TD.ShowAllParent");
			}
		}
		/// <summary>
		/// Returns 1 as soon as a direct child's State differs from state. It returns 0 when all
		/// match or there are no children, and also after a logged exception, which lets the caller
		/// take state.
		/// </summary>
		public int CheckChildCheckBoxState(Node node, int state)
		{
			try
			{
				int retFlag = 0;
				if (node.IsItemGroup)
				{
					foreach (Node mNode in node.leaf)
					{
						if (state != mNode.State)
						{
							retFlag = 1;
							break;
						}
					}
				}
				return retFlag;
			}
			catch (Exception e)
			{
				string result = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + result + " in T2TD.CheckChildCheckBoxState");
				return 0;
			}
		}


		public override NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			Node node = (Node)(item);
			// A new cell, checkbox and click handler are built on every call; the handler captures
			// this row's node.
			var cellView = new NSTableCellView();

			cellView.TextField = new NSTextField(new CGRect(42, 0, 510, 17));
			cellView.AddSubview(cellView.TextField);
			cellView.TextField.BackgroundColor = NSColor.Clear;
			cellView.TextField.Bordered = false;
			cellView.TextField.Editable = false;
			cellView.TextField.Selectable = false;
			cellView.TextField.Cell.LineBreakMode = NSLineBreakMode.TruncatingHead;

			cellView.TextField.StringValue = node.Files;
			cellView.TextField.ToolTip = node.Files;

			// The checkbox sits at x=5, the icon at x=22 and the label from x=42, all on one row.
			var button = new NSButton(new CGRect(5, 0, 16, 16));
			cellView.AddSubview(button);
			button.SetButtonType(NSButtonType.Switch);
			button.AllowsMixedState = false;
			button.State = GetNodeState(node);

			button.Activated += (object sender, EventArgs e) =>
			{
				// States 0 and 1 become 2; state 2 and any other value, including mixed 3, become
				// 1, so clicking a mixed box unchecks it and its subtree.
				if (node.State == 1 || node.State == 0)
					node.State = 2;
				else if (node.State == 2)
					node.State = 1;
				else
					node.State = 1;
				ShowAllNodes(node, node.State);
				ShowAllParent(node.Parent, node.State);
				outlineView.ReloadData();
			};

			cellView.ImageView = new NSImageView(new CGRect(22, 0, 16, 16));
			cellView.AddSubview(cellView.ImageView);
			// is the specified tableColumn the one we want to present ?
			string defaulticon = "Folder.png";
			// Icons are set only in the column titled "Folders", using the first substring test
			// that matches the trimmed lower-case name; "Inbox Contacts" gets Contact.png because
			// the contact test runs first.
			if (tableColumn.Title == "Folders")
			{
				if (node.Files.ToLower().Trim().Contains("contact") || node.Files.ToLower().Trim().Contains("addressbook") || node.Files.ToLower().Trim().Contains("whitelist") || node.Files.ToLower().Trim().Contains("blacklist") || node.Files.ToLower().Trim().Contains("kontakte") || node.Files.ToLower().Trim().Contains("addressbuch"))
					defaulticon = "Contact.png";
				else if (node.Files.ToLower().Trim().Contains("inbox"))
					defaulticon = "Inbox.png";
				else if (node.Files.ToLower().Trim().Contains("tasks"))
					defaulticon = "Task.png";
				else if (node.Files.ToLower().Trim().Contains("notes"))
					defaulticon = "Notes.png";
				else if (node.Files.ToLower().Trim().Contains("calendar") || node.Files.ToLower().Trim().Contains("kalendar"))
					defaulticon = "Calendar.png";
				else if (node.Files.ToLower().Trim().Contains("drafts"))
					defaulticon = "Draft.png";
				else if (node.Files.ToLower().Trim().Contains("sent items"))
					defaulticon = "Sent.png";
				else if (node.Files.ToLower().Trim().Contains("deleted items") || node.Files.ToLower().Trim().Contains("trash"))
					defaulticon = "Deleted.png";
				else if (node.Files.ToLower().Trim().Contains("root"))
					defaulticon = "Root.png";

				cellView.ImageView.Image = NSImage.ImageNamed(defaulticon);
				cellView.TextField.StringValue = node.Files;
			}
			return cellView;
		}

		/// <summary>
		/// Only On counts as checked; Mixed, Off and any other value give false.
		/// </summary>
		private bool GetCheckboxState(NSButton checkbox)
		{
			var state = checkbox.State;

			switch (state)
			{
				case NSCellStateValue.Mixed:
				case NSCellStateValue.Off:
					return false;
				case NSCellStateValue.On:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Maps State to the checkbox: 2 is On, 3 is Mixed, and 1 or any other value is Off.
		/// </summary>
		private NSCellStateValue GetNodeState(Node node)
		{
			try
			{
				int state;
				switch (node.State)
				{
					case 2:
						state = (int)NSCellStateValue.On;
						break;
					case 1:
						state = (int)NSCellStateValue.Off;
						break;
					case 3:
						state = (int)NSCellStateValue.Mixed;
						break;
					default:
						state = (int)NSCellStateValue.Off;
						break;
				}
				return (NSCellStateValue)state;
			}
			catch
			{
				return NSCellStateValue.Off;
			}
		}
	}
}
