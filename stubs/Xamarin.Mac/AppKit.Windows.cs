// Stand-in of the macOS host (AppKit/Foundation):
// windows, view controllers and their sheets, segues, the application and its delegate, and the
// modal alert and open panel, which take their answers from the main loop (Host.cs).
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
	public enum NSWindowButton : ulong { CloseButton = 0, ZoomButton = 2 }

	public enum NSAlertStyle : ulong { Warning = 0, Informational = 1, Critical = 2 }

	public class NSWindow : NSObject
	{
		readonly Dictionary<NSWindowButton, NSButton> buttons = new Dictionary<NSWindowButton, NSButton>();
		NSView contentView;
		NSViewController contentViewController;

		public NSWindow() { }

		public string Title { get; set; } = "";

		public NSView ContentView
		{
			get => contentView;
			set
			{
				if (contentView != null)
					contentView.window = null;
				contentView = value;
				if (value != null)
					value.window = this;
			}
		}

		public NSViewController ContentViewController
		{
			get => contentViewController;
			set { contentViewController = value; ContentView = value?.View; }
		}

		// The title bar's buttons, each one object that keeps its state.
		public NSButton StandardWindowButton(NSWindowButton b)
		{
			if (!buttons.TryGetValue(b, out NSButton button))
				buttons[b] = button = new NSButton { Title = b.ToString() };
			return button;
		}

		public void MakeKeyAndOrderFront(NSObject sender) { }
	}

	public class NSWindowController : NSObject
	{
		public NSWindowController() { }

		public NSWindow Window { get; set; }
	}

	public class NSStoryboardSegue : NSObject
	{
		public NSStoryboardSegue(string identifier, NSObject sourceController, NSObject destinationController)
		{
			Identifier = identifier;
			DestinationController = destinationController;
		}

		public string Identifier { get; }
		public NSObject DestinationController { get; }
	}

	public class NSViewController : NSObject
	{
		internal readonly Dictionary<string, StoryboardSegueInfo> segues = new Dictionary<string, StoryboardSegueInfo>();
		internal bool viewLoaded;

		public NSViewController() { }
		protected internal NSViewController(IntPtr handle) : base(handle) { }

		public virtual NSView View { get; set; }
		public virtual NSObject RepresentedObject { get; set; }

		public virtual void ViewDidLoad() { }
		public virtual void ViewWillAppear() { }
		public virtual void ViewWillDisappear() { }
		public virtual void PrepareForSegue(NSStoryboardSegue segue, NSObject sender) { }

		public void PerformSegue(string identifier, NSObject sender)
		{
			if (!segues.TryGetValue(identifier, out StoryboardSegueInfo info))
				throw new InvalidOperationException("no segue with identifier '" + identifier + "'");
			info.Perform(sender);
		}

		// The sheet gets a window of its own and is shown in front of the window until dismissed.
		public void PresentViewControllerAsSheet(NSViewController viewController)
		{
			new NSWindow().ContentViewController = viewController;
			viewController.LoadView();
			viewController.ViewWillAppear();
			Host.sheets.Add(viewController);
		}

		public void DismissViewController(NSViewController viewController)
		{
			if (!Host.sheets.Contains(viewController))
				return;
			viewController.ViewWillDisappear();
			Host.sheets.Remove(viewController);
		}

		internal void LoadView()
		{
			if (viewLoaded)
				return;
			viewLoaded = true;
			ViewDidLoad();
		}
	}

	public class NSApplicationDelegate : NSObject
	{
		public NSApplicationDelegate() { }

		public virtual void DidFinishLaunching(NSNotification notification) { }
		public virtual void WillTerminate(NSNotification notification) { }
	}

	public class NSApplication : NSObject
	{
		public static NSApplication SharedApplication { get; } = new NSApplication();

		public NSApplicationDelegate Delegate { get; set; }

		// The front-most window: the open sheet's, else the main window.
		public NSWindow KeyWindow => Host.sheets.Count > 0 ? Host.sheets[Host.sheets.Count - 1].View?.Window : MainWindow;
		public NSWindow MainWindow { get; internal set; }

		public static void Init() { }

		// Loads Main.storyboard, shows its window and runs the main loop on standard input (Host.cs).
		public static void Main(string[] args) => Host.Run(args);
	}

	public class NSAlert : NSObject
	{
		internal readonly List<string> buttons = new List<string>();

		public NSAlertStyle AlertStyle { get; set; }
		public NSImage Icon { get; set; }
		public string MessageText { get; set; } = "";
		public string InformativeText { get; set; } = "";

		public NSButton AddButton(string title)
		{
			buttons.Add(title);
			return new NSButton { Title = title };
		}

		// Prints the alert and returns the answer queued by `answer N` (1000, the first button, without one).
		public nint RunModal() => Host.RunAlert(this);
	}

	public class NSSavePanel : NSObject
	{
		internal string[] paths = new string[0];

		public NSUrl Url => paths.Length > 0 ? NSUrl.FromFilename(paths[0]) : null;

		// 1 (OK) with the path queued by `panel PATH`, else 0 (cancelled).
		public nint RunModal() => Host.RunPanel(this);
	}

	public class NSOpenPanel : NSSavePanel
	{
		public bool CanChooseDirectories { get; set; }
		public bool CanChooseFiles { get; set; } = true;
	}
}
