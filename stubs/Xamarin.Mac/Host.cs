// Stand-in of the macOS host (AppKit/Foundation):
// NSApplication.Main's body. It loads Main.storyboard, shows the window and runs the main loop:
// the queue of main-thread work (BeginInvokeOnMainThread, the SynchronizationContext that
// BackgroundWorker posts to) and the user's actions read from standard input, one a line:
//   type OUTLET TEXT | pick OUTLET TITLE | check OUTLET on|off | click NAME | tick OUTLET ROWTEXT
//   panel PATH | answer N | wait SECONDS [OUTLET TEXT | OUTLET = TEXT] | show | quit
// wait's OUTLET TEXT holds when the outlet shows TEXT; OUTLET = TEXT when it shows exactly that, as `show` prints it
// after "= " (a disabled control ends in " (disabled)").
// Controls are found by outlet name in the front-most open sheet first, then in the window.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Foundation;

namespace AppKit
{
	internal static class Host
	{
		static readonly object gate = new object();
		static readonly Queue<Action> queue = new Queue<Action>();
		static readonly Queue<nint> answers = new Queue<nint>();
		static readonly Queue<string> panels = new Queue<string>();
		static Thread mainThread;
		internal static readonly List<NSViewController> sheets = new List<NSViewController>();

		class MainLoopContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => Host.Send(() => d(state));
			public override SynchronizationContext CreateCopy() => this;
		}

		// ---------------------------------------------------------------- main thread and its queue

		internal static void Post(Action action)
		{
			lock (gate)
			{
				queue.Enqueue(action);
				Monitor.PulseAll(gate);
			}
		}

		// Inline on the main thread (or when no loop runs); from another thread, queued and waited for.
		internal static void Send(Action action)
		{
			Thread main = mainThread;
			if (main == null || Thread.CurrentThread == main)
			{
				action();
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() =>
				{
					try { action(); }
					catch (Exception ex) { error = ex; }
					finally { done.Set(); }
				});
				done.Wait();
			}
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		static bool RunOne(int timeoutMs)
		{
			Action action;
			lock (gate)
			{
				if (queue.Count == 0 && timeoutMs > 0)
					Monitor.Wait(gate, timeoutMs);
				if (queue.Count == 0)
					return false;
				action = queue.Dequeue();
			}
			Guard(action);
			return true;
		}

		// Runs what is queued, without waiting for more (at most a second, should work keep re-queueing itself).
		static void Drain()
		{
			DateTime end = DateTime.UtcNow.AddSeconds(1);
			while (DateTime.UtcNow < end && RunOne(0))
			{
			}
		}

		// An exception that escapes a command or queued work is printed and the loop goes on.
		static void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				while (ex is TargetInvocationException && ex.InnerException != null)
					ex = ex.InnerException;
				Print("ERROR: " + ex.GetType().Name + ": " + Escape(ex.Message));
				Console.Error.WriteLine(ex);
			}
		}

		static readonly object output = new object();

		static void Print(string line)
		{
			lock (output)
			{
				Console.Out.WriteLine(line);
				Console.Out.Flush();
			}
		}

		static void Fail(string message) => Print("ERROR: " + message);

		static string Escape(string s) => (s ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");

		// ---------------------------------------------------------------- NSApplication.Main

		internal static void Run(string[] args)
		{
			var app = NSApplication.SharedApplication;
			var previous = SynchronizationContext.Current;
			mainThread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(new MainLoopContext());
			lock (gate)
				queue.Clear();
			lock (answers)
				answers.Clear();
			lock (panels)
				panels.Clear();
			sheets.Clear();
			NSNotificationCenter.DefaultCenter.RemoveAll();
			try
			{
				Type delegateType = NSStoryboard.FindClass("AppDelegate");
				app.Delegate = delegateType != null && typeof(NSApplicationDelegate).IsAssignableFrom(delegateType)
					? (NSApplicationDelegate)Activator.CreateInstance(delegateType, true) : null;

				NSObject initial = NSStoryboard.FromName("Main", null).InstantiateInitialController();
				NSWindow window = (initial as NSWindowController)?.Window;
				if (window == null && initial is NSViewController only)
					window = new NSWindow { ContentViewController = only };
				app.MainWindow = window;
				NSViewController content = window?.ContentViewController;
				if (content != null)
				{
					content.LoadView();
					content.ViewWillAppear();
				}
				window?.MakeKeyAndOrderFront(app);
				app.Delegate?.DidFinishLaunching(new NSNotification("NSApplicationDidFinishLaunchingNotification", app));
				Drain();

				string line;
				// Standard input takes the place of AppKit's event loop: where NSApplicationMain
				// never returns, this loop stops at end of input or at quit, then calls
				// WillTerminate and returns to the caller.
				while ((line = Console.In.ReadLine()) != null)
				{
					line = line.TrimStart().TrimEnd('\r', '\n');
					if (line.Trim().Length == 0 || line.StartsWith("#"))
						continue;
					if (line.Trim() == "quit")
						break;
					Guard(() => Command(line));
					Drain();
				}
				app.Delegate?.WillTerminate(new NSNotification("NSApplicationWillTerminateNotification", app));
			}
			finally
			{
				mainThread = null;
				SynchronizationContext.SetSynchronizationContext(previous);
			}
		}

		// ---------------------------------------------------------------- commands

		static (string first, string rest) Split(string s)
		{
			s = s ?? "";
			int i = s.IndexOf(' ');
			return i < 0 ? (s, "") : (s.Substring(0, i), s.Substring(i + 1));
		}

		static void Command(string line)
		{
			var (verb, rest) = Split(line);
			var (name, text) = Split(rest);
			switch (verb)
			{
				case "type":
					NSObject field = Control(name);
					if (field is NSControl control)
						control.StringValue = text;
					else if (field != null)
						Fail(name + " is not a text field");
					break;
				case "pick":
					Pick(name, text);
					break;
				case "check":
					NSObject checkbox = Control(name);
					if (text.Trim() != "on" && text.Trim() != "off")
						Fail("check takes on or off, not '" + text + "'");
					else if (checkbox is NSButton box)
					{
						box.State = text.Trim() == "on" ? NSCellStateValue.On : NSCellStateValue.Off;
						box.SendAction();
					}
					else if (checkbox != null)
						Fail(name + " is not a checkbox");
					break;
				case "click":
					Click(rest.Trim());
					break;
				case "tick":
					Tick(name, text);
					break;
				case "panel":
					lock (panels)
						panels.Enqueue(rest.Trim());
					break;
				case "answer":
					if (long.TryParse(rest.Trim(), out long n))
						lock (answers)
							answers.Enqueue((nint)n);
					else
						Fail("answer takes a number, not '" + rest + "'");
					break;
				case "wait":
					Wait(rest);
					break;
				case "show":
					Show();
					break;
				default:
					Fail("unknown command '" + verb + "'");
					break;
			}
		}

		// The controllers to look in: the open sheets, front-most first, then the window's.
		static IEnumerable<NSViewController> Scopes()
		{
			for (int i = sheets.Count - 1; i >= 0; i--)
				yield return sheets[i];
			var main = NSApplication.SharedApplication.MainWindow?.ContentViewController;
			if (main != null)
				yield return main;
		}

		static NSObject Find(string name)
		{
			foreach (var scope in Scopes())
				if (Member(scope, name) is NSObject found)
					return found;
			return null;
		}

		// An outlet (or other property or field) of that name holding an object.
		static NSObject Member(object owner, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = owner.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				var p = t.GetProperty(name, flags);
				if (p != null && p.GetIndexParameters().Length == 0 && typeof(NSObject).IsAssignableFrom(p.PropertyType))
					return p.GetValue(owner) as NSObject;
				var f = t.GetField(name, flags);
				if (f != null && typeof(NSObject).IsAssignableFrom(f.FieldType))
					return f.GetValue(owner) as NSObject;
			}
			return null;
		}

		// A control the user can act on: it exists and is enabled.
		static NSObject Control(string name)
		{
			NSObject obj = Find(name);
			if (obj == null)
				Fail("no outlet named '" + name + "'");
			else if (obj is NSControl c && !c.Enabled)
			{
				Fail(name + " is disabled");
				return null;
			}
			return obj;
		}

		static void Pick(string name, string title)
		{
			switch (Control(name))
			{
				case null:
					return;
				case NSPopUpButton popup:
					int index = popup.items.FindIndex(m => m.Title == title);
					if (index < 0)
					{
						Fail(name + " has no item '" + title + "'");
						return;
					}
					popup.SelectItem(index);
					popup.SendAction();
					break;
				case NSComboBox combo:
					int item = combo.items.FindIndex(o => o?.ToString() == title);
					if (item < 0)
					{
						Fail(name + " has no item '" + title + "'");
						return;
					}
					combo.SelectItem(item);
					combo.SendAction();
					break;
				case NSTableView table:
					int row = FindRow(DrawRows(table), title);
					if (row < 0)
					{
						Fail(name + " has no row '" + title + "'");
						return;
					}
					if (!table.RowSelectable(row))
					{
						Fail(name + " row '" + title + "' can't be selected");
						return;
					}
					table.SelectRow(row, false);
					table.SendAction();
					break;
				case NSTabView tabView:
					var tab = tabView.items.FirstOrDefault(t => t.Label == title);
					if (tab == null)
						Fail(name + " has no tab '" + title + "'");
					else
						tabView.Select(tab);
					break;
				default:
					Fail(name + " is not a popup, combo box, table or outline view");
					break;
			}
		}

		// NAME is an outlet, else the action selector of a control, else a segue identifier.
		static void Click(string name)
		{
			NSObject target = Find(name);
			if (target == null)
			{
				foreach (bool visibleOnly in new[] { true, false })
				{
					foreach (var scope in Scopes())
					{
						target = Views(scope.View, visibleOnly).FirstOrDefault(v => v.actionSelector == name || v.segueInfo?.identifier == name);
						if (target != null)
							break;
					}
					if (target != null)
						break;
				}
			}
			if (target == null)
			{
				var source = Scopes().FirstOrDefault(s => s.segues.ContainsKey(name));
				if (source != null)
					source.PerformSegue(name, source);
				else
					Fail("no outlet, action or segue named '" + name + "'");
				return;
			}
			if (target is NSControl c && !c.Enabled)
				Fail(name + " is disabled");
			else if (target.segueInfo != null)
				target.segueInfo.Perform(target);
			else if (target is NSButton button)
				button.PerformClick(button);
			else if (target is NSControl control)
				control.SendAction();
			else if (target.actionSelector != null)
				SendStoryboardAction(target);
			else
				Fail(name + " can't be clicked");
		}

		static void Tick(string name, string rowText)
		{
			NSObject obj = Control(name);
			if (!(obj is NSTableView table))
			{
				if (obj != null)
					Fail(name + " is not a table or outline view");
				return;
			}
			var rows = DrawRows(table);
			int row = FindRow(rows, rowText);
			if (row < 0)
			{
				Fail(name + " has no row '" + rowText + "'");
				return;
			}
			var buttons = rows[row].views.SelectMany(v => Views(v, false)).OfType<NSButton>().ToList();
			var box = buttons.FirstOrDefault(b => b.IsCheckbox) ?? buttons.FirstOrDefault();
			if (box == null)
			{
				Fail(name + " row '" + rowText + "' has no checkbox");
				return;
			}
			box.State = box.State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
			box.SendAction();
		}

		static void Wait(string rest)
		{
			var (secondsText, condition) = Split(rest.Trim());
			var (name, text) = Split(condition);
			if (!double.TryParse(secondsText, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
			{
				Fail("wait takes seconds, not '" + secondsText + "'");
				return;
			}
			if (name.Length > 0 && Find(name) == null)
			{
				Fail("no outlet named '" + name + "'");
				return;
			}
			bool exact = text.StartsWith("= ");
			if (exact)
				text = text.Substring(2);
			Func<bool> done = () => name.Length > 0 && Find(name) is NSView v && (exact ? Printed(v) == text : Shown(v).Contains(text));
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (!done())
			{
				int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
				if (left <= 0)
				{
					if (name.Length > 0)
						Fail("wait timed out: " + name + " shows \"" + (Find(name) is NSView v ? Escape(Shown(v)) : "") + "\"");
					return;
				}
				RunOne(Math.Min(left, 50));
			}
		}

		// ---------------------------------------------------------------- actions

		// The control's storyboard action: the [Action] method for its selector on its target, or,
		// with no target (First Responder), on the sheet's controller, the window's, then the app delegate.
		internal static void SendStoryboardAction(NSObject sender)
		{
			string selector = sender.actionSelector;
			if (selector == null)
				return;
			// Unlike AppKit's responder chain, which also tries views, windows and window
			// controllers, a control with no target is tried only on the open sheets' controllers
			// (front-most first), the main window's controller and the app delegate, and the first
			// one with a matching method wins.
			var targets = sender.actionTarget != null ? new NSObject[] { sender.actionTarget }
				: Scopes().Cast<NSObject>().Append(NSApplication.SharedApplication.Delegate).Where(t => t != null).ToArray();
			foreach (var target in targets)
			{
				MethodInfo method = ActionMethod(target.GetType(), selector);
				if (method == null)
					continue;
				try
				{
					method.Invoke(target, method.GetParameters().Length == 1 ? new object[] { sender } : new object[0]);
				}
				catch (TargetInvocationException ex) when (ex.InnerException != null)
				{
					ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				}
				return;
			}
			Fail("no method for action '" + selector + "'");
		}

		static MethodInfo ActionMethod(Type type, string selector)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (var m in t.GetMethods(flags))
					if (m.GetCustomAttribute<ActionAttribute>()?.Selector == selector)
						return m;
			// This second pass goes beyond Xamarin.Mac, where only methods exported to
			// Objective-C, as [Action] does, answer a selector: any instance method named as the
			// selector without its trailing colon, with at most one parameter, is taken, so
			// "Save:" reaches a method Save() or Save(sender).
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (var m in t.GetMethods(flags))
					if (m.Name == selector.TrimEnd(':') && m.GetParameters().Length <= 1)
						return m;
			return null;
		}

		// ---------------------------------------------------------------- alerts and panels

		internal static nint RunAlert(NSAlert alert)
		{
			// Where AppKit's RunModal waits for a click and returns 1000 for the first button,
			// 1001 for the second and so on, this takes the next number queued by answer, whatever
			// its value, or 1000 with none queued, and returns at once after printing the alert.
			nint answer;
			lock (answers)
				answer = answers.Count > 0 ? answers.Dequeue() : 1000;
			// With no buttons added the alert is listed with OK, the one button AppKit shows then.
			var buttons = alert.buttons.Count > 0 ? alert.buttons : new List<string> { "OK" };
			Print("ALERT: " + Escape(alert.MessageText) + " | " + Escape(alert.InformativeText) + " [" + string.Join(", ", buttons) + "]");
			return answer;
		}

		internal static nint RunPanel(NSSavePanel panel)
		{
			string path;
			// No panel is shown: the next path queued by panel is taken without checking that it
			// exists or suits CanChooseFiles and CanChooseDirectories, and with none queued the
			// result is 0, as for a cancel in AppKit.
			lock (panels)
				path = panels.Count > 0 ? panels.Dequeue() : null;
			if (path == null)
			{
				panel.paths = new string[0];
				Print("PANEL: cancelled");
				return 0;
			}
			// A relative path is made absolute against the process's current directory, so Url
			// always carries a full path.
			panel.paths = new[] { Path.GetFullPath(path) };
			Print("PANEL: " + panel.paths[0]);
			return 1;
		}

		// ---------------------------------------------------------------- show

		// The view and its descendants, depth first; visibleOnly skips hidden views and unselected tabs.
		static IEnumerable<NSView> Views(NSView root, bool visibleOnly)
		{
			if (root == null || (visibleOnly && root.Hidden))
				yield break;
			yield return root;
			var children = new List<NSView>(root.subviews);
			if (root is NSTableCellView cell)
				foreach (NSView v in new NSView[] { cell.TextField, cell.ImageView })
					if (v != null && !children.Contains(v))
						children.Add(v);
			if (root is NSTabView tabView)
				children.AddRange(tabView.items.Where(t => !visibleOnly || t == tabView.Selected).Select(t => t.View).Where(v => v != null));
			foreach (var child in children)
				foreach (var v in Views(child, visibleOnly))
					yield return v;
		}

		class Row
		{
			internal int level;
			internal NSView[] views;
			internal List<string> texts;
			internal string line;
		}

		// Each row as the delegate draws it: per column, the checkbox state and the text fields' text.
		static List<Row> DrawRows(NSTableView table)
		{
			var rows = new List<Row>();
			var columns = table.columns.Count > 0 ? table.columns : new List<NSTableColumn> { null };
			int count = table.RowTotal();
			for (int r = 0; r < count; r++)
			{
				var row = new Row { level = table.RowLevel(r), views = columns.Select(c => table.RowView(c, r)).ToArray(), texts = new List<string>() };
				var cells = new List<string>();
				foreach (var view in row.views)
				{
					var marks = new List<string>();
					var texts = new List<string>();
					foreach (var v in Views(view, true))
					{
						if (v is NSButton b)
							marks.Add(b.IsCheckbox || b.IsRadio ? StateMark(b.State) : "[" + b.Title + "]");
						else if (v is NSTextField f)
							texts.Add(f.StringValue);
					}
					row.texts.AddRange(texts);
					cells.Add(string.Join(" ", marks.Concat(texts)));
				}
				row.line = new string(' ', 2 * row.level) + Escape(string.Join(" | ", cells));
				rows.Add(row);
			}
			return rows;
		}

		static int FindRow(List<Row> rows, string text)
		{
			int row = rows.FindIndex(r => r.texts.Any(t => t.Trim() == text.Trim()));
			return row >= 0 ? row : rows.FindIndex(r => r.texts.Any(t => t.StartsWith(text)));
		}

		static string StateMark(NSCellStateValue state) => state == NSCellStateValue.On ? "[x]" : state == NSCellStateValue.Mixed ? "[-]" : "[ ]";

		// The value `show` prints for a view (null: the view is not shown), and for tables the rows.
		static string Value(NSView view)
		{
			switch (view)
			{
				case NSTableView table:
					int count = table.RowTotal();
					int selected = (int)table.SelectedRow;
					return count + " rows" + (selected >= 0 ? ", selected: " + DrawRows(table)[selected].line.Trim() : "");
				case NSPopUpButton popup:
					return popup.SelectedItem?.Title ?? "";
				case NSButton button:
					return button.IsCheckbox || button.IsRadio ? (button.State == NSCellStateValue.On ? "[on] " : button.State == NSCellStateValue.Mixed ? "[mixed] " : "[off] ") + button.Title : button.Title;
				case NSTextField field:
					return field.StringValue;
				case NSProgressIndicator progress:
					return progress.DoubleValue.ToString(CultureInfo.InvariantCulture) + (progress.animating ? " (animating)" : "");
				case NSTabView tabView:
					return tabView.Selected?.Label ?? "";
				case NSBox box:
					return box.Title;
				default:
					return null;
			}
		}

		static string Shown(NSView view)
		{
			string value = Value(view) ?? "";
			if (view is NSTableView table)
				value += "\n" + string.Join("\n", DrawRows(table).Select(r => r.line));
			return value;
		}

		// The value as `show` prints it.
		static string Printed(NSView view) => Escape(Value(view)) + (view is NSControl c && !c.Enabled ? " (disabled)" : "");

		// The scope's outlets by object: [Outlet] properties first, then other view properties and fields.
		static Dictionary<NSObject, string> Names(NSViewController scope)
		{
			var names = new Dictionary<NSObject, string>(ReferenceEqualityComparer.Instance);
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			var members = new List<(string name, bool outlet, Func<object> get)>();
			foreach (var p in scope.GetType().GetProperties(flags))
				if (p.GetIndexParameters().Length == 0 && typeof(NSView).IsAssignableFrom(p.PropertyType) && p.GetMethod != null)
					members.Add((p.Name, p.GetCustomAttribute<OutletAttribute>() != null, () => p.GetValue(scope)));
			for (Type t = scope.GetType(); t != null; t = t.BaseType)
				foreach (var f in t.GetFields(flags | BindingFlags.DeclaredOnly))
					if (typeof(NSView).IsAssignableFrom(f.FieldType) && !f.Name.Contains('<'))
						members.Add((f.Name, false, () => f.GetValue(scope)));
			foreach (var m in members.OrderBy(m => m.outlet ? 0 : 1))
			{
				object value;
				try { value = m.get(); } catch { continue; }
				if (value is NSObject o && !names.ContainsKey(o))
					names[o] = m.name;
			}
			return names;
		}

		static void Show()
		{
			var app = NSApplication.SharedApplication;
			Print("WINDOW: " + Escape(app.MainWindow?.Title));
			var main = app.MainWindow?.ContentViewController;
			if (main != null)
				ShowViews(main);
			foreach (var sheet in sheets)
			{
				Print("SHEET: " + sheet.GetType().Name);
				ShowViews(sheet);
			}
		}

		static void ShowViews(NSViewController scope)
		{
			var names = Names(scope);
			foreach (var view in Views(scope.View, true))
			{
				string value = Value(view);
				if (value == null)
					continue;
				names.TryGetValue(view, out string name);
				if (name == null && (view is NSBox || view is NSTabView) && value.Length == 0)
					continue;
				string label = name ?? (view.actionSelector != null ? "[" + view.actionSelector + "]"
					: view.segueInfo?.identifier != null ? "[segue " + view.segueInfo.identifier + "]" : "-");
				Print(label + " (" + view.GetType().Name + ") = " + Printed(view));
				if (view is NSTableView table)
				{
					int selected = (int)table.SelectedRow;
					var rows = DrawRows(table);
					for (int r = 0; r < rows.Count; r++)
						Print((r == selected ? "> " : "  ") + rows[r].line);
				}
			}
		}
	}
}
