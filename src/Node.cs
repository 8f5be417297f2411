/*
 * Tree node for an outline view: leaf holds the children and Parent links upward. State carries
 * the checkbox value that Tab2TableDelegate reads and spreads through the tree. It also holds
 * text, path and count fields and a list of Aspose PST FolderInfo objects.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace IxvaNex
{
	public class Node : NSObject
	{
		//***************** For Tab2 - Non UI
		public IList<Node> leaf = new List<Node>();
		/// <summary>
		/// Another name for leaf; assigning it replaces the list that leaf refers to.
		/// </summary>
		public IList<Node> Tab2TableList
		{
			get { return leaf; }
			set { leaf = value; }
		}

		/// <summary>
		/// Checkbox value as used by Tab2TableDelegate: 2 checked, 0 or 1 unchecked, 3 mixed.
		/// </summary>
		public int State { get; set; }
		internal bool isItemgroup = false;
		public int MSGCount { get; set; }
		/// <summary>
		/// Computed from leaf on each read, so adding a first child makes the node expandable.
		/// </summary>
		public bool IsItemGroup
		{
			get { return this.leaf.Count > 0; }
		}
		//*****************



		//For all
		///////////////////////////////////
		public Node Parent { get; set; }
		public string Tag { get; set; }
		public string Files { get; set; } = "";
		public string Type { get; set; }
		public string PST { get; set; }
		public string ContainerClass { get; set; }
		public string FullPath { get; set; }
		public List<string> EmailList { get; set; }
		public List<Aspose.Email.Storage.Pst.FolderInfo> NodeFolders = new List<Aspose.Email.Storage.Pst.FolderInfo>();
		////////////////////////////////////////

		public Node() { }
		/// <summary>
		/// Only records the parent; it does not add this node to parent.leaf.
		/// </summary>
		public Node(Node parent)
		{
			Parent = parent;
		}
		public Node(string title, string tag, string path, int msgcount)
		{
			this.Files = title;
			this.Tag = tag;
			this.FullPath = path;
			this.MSGCount = msgcount;
		}

	}
}
