/*
 * Feeds an outline view from Node trees: the top level comes from Tab2TableList, and each node's
 * children come from that node's own Tab2TableList.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace IxvaNex
{
	public class Tab2TableDataSource : NSOutlineViewDataSource
	{
		protected Node tdsNode;

		public List<Node> Tab2TableList = new List<Node>();

		public Tab2TableDataSource()
		{
		}

		public override nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
		{
			if (item == null)
			{ // root item
				// The root always reports one child, so only Tab2TableList[0] is requested at the
				// top level and it must exist.
				return 1;
			}

			Node node = item as Node;
			if (node != null)
			{
				return node.Tab2TableList.Count;
			}

			return 0;
		}

		public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
		{
			if (item == null)
			{ // root item
				return Tab2TableList[(int)childIndex];
			}
			return ((Node)item).Tab2TableList[(int)childIndex];
		}

		public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
		{
			if (item != null)
				return (item as Node)?.IsItemGroup ?? false;
			// For a null item the answer comes from the protected tdsNode, and is false while it
			// is null.
			return this.tdsNode != null && this.tdsNode.IsItemGroup;
		}
	}
}
