// Stand-in of the macOS host (AppKit/Foundation):
// the views and controls the program calls, each keeping its state (value, title, hidden,
// enabled, items and selection) so that the main loop (Host.cs) can act on them and show them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public enum NSCellStateValue : long { Mixed = -1, Off = 0, On = 1 }

	public enum NSButtonType : ulong { Switch = 3, Radio = 4, MomentaryPushIn = 7 }

	public enum NSLineBreakMode : ulong { TruncatingHead = 3 }

	public enum NSImageName { Caution, Info, StatusAvailable }

	public class NSColor : NSObject
	{
		NSColor(double r, double g, double b, double a) { Red = r; Green = g; Blue = b; Alpha = a; }
		internal double Red, Green, Blue, Alpha;
		public static NSColor Clear => new NSColor(0, 0, 0, 0);
		public static NSColor FromCalibratedRgb(NFloat red, NFloat green, NFloat blue) => new NSColor(red, green, blue, 1);
	}

	public class NSImage : NSObject
	{
		internal string name;

		// A bundle image is found in the resources folder; a missing one gives null, as on a Mac.
		public static NSImage ImageNamed(string name)
		{
			// The name must match a file name exactly, extension included. AppKit's imageNamed
			// also finds an image resource from its name without the extension.
			if (name == null || !File.Exists(Path.Combine(NSBundle.MainBundle.ResourcePath, name)))
				return null;
			return new NSImage { name = name };
		}

		public static NSImage ImageNamed(NSImageName name) => new NSImage { name = name.ToString() };
	}

	public class NSView : NSObject
	{
		internal readonly List<NSView> subviews = new List<NSView>();
		internal NSWindow window;

		public NSView() { }
		/// <summary>
		/// The frame is ignored because no view here keeps a frame or size. AppKit sets the view's
		/// frame from frameRect.
		/// </summary>
		public NSView(CGRect frameRect) { }
		protected internal NSView(IntPtr handle) : base(handle) { }

		public bool Hidden { get; set; }
		public string Identifier { get; set; }
		public string ToolTip { get; set; }
		public NSView Superview { get; internal set; }
		public NSWindow Window => window ?? Superview?.Window;

		public void AddSubview(NSView aView)
		{
			aView.Superview?.subviews.Remove(aView);
			aView.Superview = this;
			subviews.Add(aView);
		}
	}

	public class NSCell : NSObject
	{
		public NSLineBreakMode LineBreakMode { get; set; }
		public NSView ControlView { get; internal set; }
	}

	public class NSButtonCell : NSCell
	{
		public NSColor BackgroundColor { get; set; }
	}

	public class NSPopUpButtonCell : NSButtonCell
	{
	}

	public class NSMenuItem : NSObject
	{
		public NSMenuItem() { }
		public NSMenuItem(string title) { Title = title; }
		public string Title { get; set; } = "";
	}

	public class NSControl : NSView
	{
		NSCell cell;
		string stringValue = "";

		public NSControl() { }
		public NSControl(CGRect frameRect) : base(frameRect) { }
		protected internal NSControl(IntPtr handle) : base(handle) { }

		public bool Enabled { get; set; } = true;

		public virtual string StringValue
		{
			get => stringValue;
			set => stringValue = value ?? "";
		}

		public int IntValue
		{
			get { int.TryParse(StringValue, out int i); return i; }
			set => StringValue = value.ToString();
		}

		public NSCell Cell
		{
			get
			{
				if (cell == null)
					Cell = this is NSPopUpButton ? new NSPopUpButtonCell() : this is NSButton ? new NSButtonCell() : new NSCell();
				return cell;
			}
			set
			{
				cell = value;
				if (value != null)
					value.ControlView = this;
			}
		}

		/// <summary>
		/// Does nothing here, since views keep no size. AppKit resizes the control to fit its
		/// content.
		/// </summary>
		public void SizeToFit() { }

		public event EventHandler Activated;

		// The control's action as AppKit sends it: the Activated event, then the storyboard's action.
		internal void SendAction()
		{
			Activated?.Invoke(this, EventArgs.Empty);
			Host.SendStoryboardAction(this);
		}
	}

	public class NSTextField : NSControl
	{
		public NSTextField() { Editable = true; Selectable = true; Bordered = true; }
		public NSTextField(CGRect frameRect) : base(frameRect) { Editable = true; Selectable = true; Bordered = true; }

		public bool Editable { get; set; }
		public bool Selectable { get; set; }
		public bool Bordered { get; set; }
		public NSColor BackgroundColor { get; set; }
	}

	public class NSSecureTextField : NSTextField
	{
		public NSSecureTextField() { }
	}

	public class NSComboBox : NSTextField
	{
		internal readonly List<NSObject> items = new List<NSObject>();

		public NSComboBox() { }

		public nint Count => items.Count;
		public nint SelectedIndex { get; private set; } = -1;

		public override string StringValue
		{
			get => base.StringValue;
			set { base.StringValue = value; SelectedIndex = -1; }
		}

		public NSObject GetItemObject(nint index) => items[(int)index];

		public void Add(NSObject value) => items.Add(value);

		public void SelectItem(nint index)
		{
			string text = items[(int)index]?.ToString() ?? "";
			base.StringValue = text;
			SelectedIndex = index;
		}
	}

	public class NSButton : NSControl
	{
		internal NSButtonType buttonType = NSButtonType.MomentaryPushIn;

		public NSButton() { }
		public NSButton(CGRect frameRect) : base(frameRect) { }

		public string Title { get; set; } = "";
		public NSCellStateValue State { get; set; }
		public bool AllowsMixedState { get; set; }
		public bool Bordered { get; set; } = true;
		public NSColor ContentTintColor { get; set; }

		public new NSButtonCell Cell
		{
			get => (NSButtonCell)base.Cell;
		}

		public void SetButtonType(NSButtonType aType) => buttonType = aType;

		internal bool IsCheckbox => buttonType == NSButtonType.Switch;
		internal bool IsRadio => buttonType == NSButtonType.Radio;

		// A user's click: a checkbox toggles, a radio button turns on (and its group off), then the action.
		public void PerformClick(NSObject sender)
		{
			if (IsCheckbox)
				State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
			else if (IsRadio)
			{
				State = NSCellStateValue.On;
				if (Superview != null)
					foreach (var v in Superview.subviews)
						if (v != this && v is NSButton b && b.IsRadio && b.actionSelector == actionSelector)
							b.State = NSCellStateValue.Off;
			}
			SendAction();
		}
	}

	public class NSPopUpButton : NSButton
	{
		internal readonly List<NSMenuItem> items = new List<NSMenuItem>();
		int selected = -1;

		public NSPopUpButton() { }

		public NSMenuItem SelectedItem => selected >= 0 && selected < items.Count ? items[selected] : null;
		public nint IndexOfSelectedItem => selected;

		// As in AppKit, a title already in the menu is removed before the new item is added at the end.
		public void AddItem(string title)
		{
			RemoveTitle(title);
			items.Add(new NSMenuItem(title));
			if (selected < 0)
				selected = 0;
		}

		public void RemoveItem(string title)
		{
			RemoveTitle(title);
		}

		public void RemoveAllItems()
		{
			items.Clear();
			selected = -1;
		}

		public void SelectItem(nint index)
		{
			if (index < -1 || index >= items.Count)
				throw new ArgumentOutOfRangeException(nameof(index));
			selected = (int)index;
		}

		internal void AddMenuItem(NSMenuItem item, bool select)
		{
			items.Add(item);
			if (select || selected < 0)
				selected = items.Count - 1;
		}

		void RemoveTitle(string title)
		{
			int i = items.FindIndex(m => m.Title == title);
			if (i < 0)
				return;
			items.RemoveAt(i);
			if (i < selected)
				selected--;
			else if (i == selected)
				selected = items.Count > 0 ? 0 : -1;
		}
	}

	public class NSProgressIndicator : NSView
	{
		internal bool animating;

		public NSProgressIndicator() { }

		public double DoubleValue { get; set; }
		public void StartAnimation(NSObject sender) => animating = true;
		public void StopAnimation(NSObject sender) => animating = false;
	}

	public class NSImageView : NSControl
	{
		public NSImageView() { }
		public NSImageView(CGRect frameRect) : base(frameRect) { }

		public NSImage Image { get; set; }
	}

	public class NSBox : NSView
	{
		public NSBox() { }

		public string Title { get; set; } = "";
	}

	public class NSScrollView : NSView
	{
		public NSScrollView() { }
	}

	public class NSClipView : NSView
	{
		public NSClipView() { }
	}

	public class NSSplitView : NSView
	{
		public NSSplitView() { }
	}

	public class NSTabViewItem : NSObject
	{
		NSView view;

		public NSTabViewItem() { }

		public string Label { get; set; } = "";
		public NSTabView TabView { get; internal set; }

		public NSView View
		{
			get => view;
			set { view = value; if (value != null) value.Superview = TabView; }
		}
	}

	// Only the selected item's view is shown; every item's view has the tab view as its superview.
	public class NSTabView : NSView
	{
		internal readonly List<NSTabViewItem> items = new List<NSTabViewItem>();

		public NSTabView() { }

		public NSTabViewItem Selected { get; private set; }

		public void Add(NSTabViewItem tabViewItem)
		{
			tabViewItem.TabView = this;
			if (tabViewItem.View != null)
				tabViewItem.View.Superview = this;
			items.Add(tabViewItem);
			if (Selected == null)
				Selected = tabViewItem;
		}

		public void Select(NSTabViewItem tabViewItem)
		{
			if (items.Contains(tabViewItem))
				Selected = tabViewItem;
		}
	}
}
