// Stand-in of the macOS host (AppKit/Foundation):
// the storyboard loader. It reads the subset of Xcode's storyboard XML that Main.storyboard uses
// (scenes, controllers, views and their cells, outlets, actions, segues): it creates the objects
// of a scene (custom classes through their (IntPtr) constructor), sets the [Outlet] properties,
// joins actions and segues, and calls AwakeFromNib on each object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Foundation;

namespace AppKit
{
	// A segue joined to a control (or by identifier to its scene's controller).
	internal class StoryboardSegueInfo
	{
		internal NSStoryboard storyboard;
		internal string identifier, destination;
		internal NSViewController source;

		// PrepareForSegue on the source, then the destination is presented as a sheet.
		internal void Perform(NSObject sender)
		{
			// Every segue is presented as a sheet here, whatever its kind in the storyboard.
			// AppKit presents the destination according to the segue's kind, such as show, modal,
			// popover or sheet.
			NSObject dest = storyboard.Instantiate(destination);
			var segue = new NSStoryboardSegue(identifier, source, dest);
			source.PrepareForSegue(segue, sender);
			var vc = dest as NSViewController ?? (dest as NSWindowController)?.Window?.ContentViewController;
			if (vc != null)
				source.PresentViewControllerAsSheet(vc);
		}
	}

	public class NSStoryboard : NSObject
	{
		static readonly Dictionary<string, Type> elementClasses = new Dictionary<string, Type>
		{
			["windowController"] = typeof(NSWindowController), ["viewController"] = typeof(NSViewController),
			["window"] = typeof(NSWindow), ["view"] = typeof(NSView), ["customView"] = typeof(NSView),
			["textField"] = typeof(NSTextField), ["secureTextField"] = typeof(NSSecureTextField),
			["button"] = typeof(NSButton), ["popUpButton"] = typeof(NSPopUpButton), ["comboBox"] = typeof(NSComboBox),
			["box"] = typeof(NSBox), ["progressIndicator"] = typeof(NSProgressIndicator), ["tabView"] = typeof(NSTabView),
			["tabViewItem"] = typeof(NSTabViewItem), ["scrollView"] = typeof(NSScrollView), ["clipView"] = typeof(NSClipView),
			["outlineView"] = typeof(NSOutlineView), ["tableView"] = typeof(NSTableView), ["tableColumn"] = typeof(NSTableColumn),
			["splitView"] = typeof(NSSplitView), ["imageView"] = typeof(NSImageView), ["menuItem"] = typeof(NSMenuItem),
		};
		static readonly Dictionary<string, Type> customClasses = new Dictionary<string, Type>();

		readonly XDocument doc;
		readonly Dictionary<string, XElement> controllers = new Dictionary<string, XElement>();

		NSStoryboard(XDocument doc)
		{
			this.doc = doc;
			foreach (var e in doc.Descendants())
				if ((string)e.Attribute("sceneMemberID") == "viewController" && e.Attribute("id") != null)
					controllers[(string)e.Attribute("id")] = e;
		}

		// Reads <bundle's ResourcePath>/<name>.storyboard.
		public static NSStoryboard FromName(string name, NSBundle storyboardBundleOrNil)
		{
			var bundle = storyboardBundleOrNil ?? NSBundle.MainBundle;
			return new NSStoryboard(XDocument.Load(Path.Combine(bundle.ResourcePath, name + ".storyboard")));
		}

		/// <summary>
		/// A storyboard with no initialViewController attribute throws here, because Instantiate
		/// rejects a null id. AppKit returns null when there is no initial controller.
		/// </summary>
		public NSObject InstantiateInitialController() => Instantiate((string)doc.Root.Attribute("initialViewController"));

		class Scene
		{
			internal NSObject root;
			internal readonly Dictionary<string, NSObject> objects = new Dictionary<string, NSObject>();
			internal readonly List<NSObject> created = new List<NSObject>();
			internal readonly List<(NSObject owner, XElement connection)> connections = new List<(NSObject, XElement)>();
		}

		// Creates the controller with that id and everything in its scene.
		internal NSObject Instantiate(string id)
		{
			if (id == null || !controllers.TryGetValue(id, out XElement element))
				throw new InvalidOperationException("storyboard has no controller with id '" + id + "'");
			var scene = new Scene();
			Build(element, null, scene);
			foreach (var (owner, c) in scene.connections)
				Connect(owner, c, scene);
			for (int i = scene.created.Count - 1; i >= 0; i--)
				scene.created[i].AwakeFromNib();
			return scene.root;
		}

		void Build(XElement e, NSObject parent, Scene scene)
		{
			string name = e.Name.LocalName;
			// Prototype cell views are skipped, so no identifier is registered for MakeView.
			// AppKit keeps them so that makeViewWithIdentifier can return a copy of one.
			if (name == "prototypeCellViews" || (string)e.Attribute("sceneMemberID") == "firstResponder")
				return;
			if (name == "connections")
			{
				foreach (var c in e.Elements())
					scene.connections.Add((parent, c));
				return;
			}
			if (name == "tableHeaderCell" && parent is NSTableColumn column)
			{
				column.Title = (string)e.Attribute("title") ?? column.Title;
				return;
			}
			if (name == "string" && e.Parent?.Name.LocalName == "objectValues" && (parent as NSCell)?.ControlView is NSComboBox combo)
			{
				combo.Add(new NSString(e.Value));
				return;
			}

			NSObject obj = parent;
			Type type = ClassFor(e, parent);
			if (type != null)
			{
				obj = Create(type);
				string id = (string)e.Attribute("id");
				if (id != null)
					scene.objects[id] = obj;
				scene.created.Add(obj);
				if (scene.root == null)
					scene.root = obj;
				Apply(obj, e);
				Attach(parent, obj, e);
			}
			foreach (var child in e.Elements())
				Build(child, obj, scene);

			if (obj is NSPopUpButtonCell cell && type != null && cell.ControlView is NSPopUpButton popup
				&& e.Attribute("selectedItem") is XAttribute sel && scene.objects.TryGetValue(sel.Value, out NSObject item))
				popup.SelectItem(popup.items.IndexOf(item as NSMenuItem));
			if (obj is NSTabView tabView && type != null
				&& e.Attribute("initialItem") is XAttribute first && scene.objects.TryGetValue(first.Value, out NSObject tab))
				tabView.Select(tab as NSTabViewItem);
		}

		Type ClassFor(XElement e, NSObject parent)
		{
			string name = e.Name.LocalName;
			string custom = (string)e.Attribute("customClass");
			if (custom != null && FindClass(custom) is Type t)
				return t;
			if (custom != null)
				Console.Error.WriteLine("storyboard: class '" + custom + "' not found; using the element's AppKit class");
			if (name.EndsWith("Cell") && (string)e.Attribute("key") == "cell" && parent is NSControl)
				return name == "popUpButtonCell" ? typeof(NSPopUpButtonCell) : name == "buttonCell" ? typeof(NSButtonCell) : typeof(NSCell);
			if (elementClasses.TryGetValue(name, out Type known))
				return known;
			return e.Parent?.Name.LocalName == "subviews" ? typeof(NSView) : null;
		}

		// The class registered with [Register(name)], or named name, in the program's assemblies.
		internal static Type FindClass(string name)
		{
			lock (customClasses)
			{
				if (customClasses.TryGetValue(name, out Type cached))
					return cached;
				Type found = Search(name, AppDomain.CurrentDomain.GetAssemblies());
				if (found == null)
				{
					// A test host may not have loaded the program yet: load the assemblies beside it that use this host.
					var loaded = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name).ToList();
					var more = new List<Assembly>();
					foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
						if (!loaded.Contains(Path.GetFileNameWithoutExtension(file)) && UsesHost(file))
							try { more.Add(Assembly.Load(AssemblyName.GetAssemblyName(file))); } catch { }
					found = Search(name, more);
				}
				if (found != null)
					customClasses[name] = found;
				return found;
			}
		}

		static bool UsesHost(string file)
		{
			try
			{
				using (var pe = new System.Reflection.PortableExecutable.PEReader(File.OpenRead(file)))
				{
					if (!pe.HasMetadata)
						return false;
					var md = System.Reflection.Metadata.PEReaderExtensions.GetMetadataReader(pe);
					string self = typeof(NSObject).Assembly.GetName().Name;
					return md.AssemblyReferences.Any(h => md.GetString(md.GetAssemblyReference(h).Name) == self);
				}
			}
			catch
			{
				return false;
			}
		}

		static Type Search(string name, IEnumerable<Assembly> assemblies)
		{
			var list = assemblies.ToList();
			var entry = Assembly.GetEntryAssembly();
			if (entry != null && list.Remove(entry))
				list.Insert(0, entry);
			Type byName = null;
			foreach (var a in list)
			{
				Type[] types;
				try { types = a.GetTypes(); }
				catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(x => x != null).ToArray(); }
				catch { continue; }
				foreach (var t in types)
				{
					if (!typeof(NSObject).IsAssignableFrom(t) || t.IsAbstract)
						continue;
					if (t.GetCustomAttribute<RegisterAttribute>(false)?.Name == name)
						return t;
					if (byName == null && t.Name == name)
						byName = t;
				}
			}
			return byName;
		}

		// The program's classes through their (IntPtr) constructor, AppKit's through their plain one.
		static NSObject Create(Type type)
		{
			var ctor = type.Assembly == typeof(NSObject).Assembly ? null
				: type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr) }, null);
			if (ctor != null)
				return (NSObject)ctor.Invoke(new object[] { IntPtr.Zero });
			return (NSObject)Activator.CreateInstance(type, true);
		}

		static void Apply(NSObject obj, XElement e)
		{
			string title = (string)e.Attribute("title");
			if (obj is NSView view)
			{
				view.Hidden = (string)e.Attribute("hidden") == "YES";
				view.Identifier = (string)e.Attribute("identifier") ?? view.Identifier;
				view.ToolTip = (string)e.Attribute("toolTip") ?? view.ToolTip;
			}
			if (obj is NSControl control && (string)e.Attribute("enabled") == "NO")
				control.Enabled = false;
			switch (obj)
			{
				case NSBox box: box.Title = title ?? ""; break;
				case NSWindow window: window.Title = title ?? ""; break;
				case NSMenuItem item: item.Title = title ?? ""; break;
				case NSTableColumn column:
					column.Title = title ?? column.Title;
					column.Identifier = (string)e.Attribute("identifier") ?? "";
					break;
				case NSTabViewItem tab: tab.Label = (string)e.Attribute("label") ?? ""; break;
				case NSProgressIndicator progress:
					if (double.TryParse((string)e.Attribute("doubleValue"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d))
						progress.DoubleValue = d;
					break;
			}
		}

		// A control's cell carries its text, button type, state and enabled flag.
		static void ApplyCell(NSControl control, XElement cell)
		{
			string title = (string)cell.Attribute("title");
			string state = (string)cell.Attribute("state");
			if (control is NSPopUpButton)
			{
			}
			else if (control is NSButton button)
			{
				button.Title = title ?? "";
				string type = (string)cell.Attribute("type");
				if (type == "check")
					button.SetButtonType(NSButtonType.Switch);
				else if (type == "radio")
					button.SetButtonType(NSButtonType.Radio);
				button.State = state == "on" ? NSCellStateValue.On : state == "mixed" ? NSCellStateValue.Mixed : NSCellStateValue.Off;
			}
			else if (title != null)
				control.StringValue = title;
			if (control is NSTextField field)
				field.Editable = (string)cell.Attribute("editable") == "YES";
			if ((string)cell.Attribute("enabled") == "NO")
				control.Enabled = false;
		}

		static void Attach(NSObject parent, NSObject obj, XElement e)
		{
			switch (obj)
			{
				case NSCell cell when parent is NSControl control:
					if (!(control is NSButton) || cell is NSButtonCell)
						control.Cell = cell;
					else
						cell.ControlView = control;
					ApplyCell(control, e);
					break;
				case NSMenuItem item:
					if (((parent as NSCell)?.ControlView ?? parent) is NSPopUpButton popup)
						popup.AddMenuItem(item, (string)e.Attribute("state") == "on");
					break;
				case NSWindow window when parent is NSWindowController wc:
					wc.Window = window;
					break;
				case NSTabViewItem tab when parent is NSTabView tabView:
					tabView.Add(tab);
					break;
				case NSTableColumn column when parent is NSTableView table:
					table.AddColumn(column);
					break;
				case NSView view:
					if (parent is NSViewController vc)
						vc.View = view;
					else if (parent is NSTabViewItem tab)
						tab.View = view;
					else if (parent is NSWindow window)
						window.ContentView = view;
					else if (parent is NSView superview)
						superview.AddSubview(view);
					break;
			}
		}

		void Connect(NSObject owner, XElement c, Scene scene)
		{
			if (owner == null)
				return;
			string dest = (string)c.Attribute("destination");
			switch (c.Name.LocalName)
			{
				case "outlet":
					if (dest != null && scene.objects.TryGetValue(dest, out NSObject value))
						SetOutlet(owner, (string)c.Attribute("property"), value);
					break;
				case "action":
					owner.actionSelector = (string)c.Attribute("selector");
					string target = (string)c.Attribute("target");
					owner.actionTarget = target != null && scene.objects.TryGetValue(target, out NSObject t) ? t : null;
					break;
				case "segue":
					if ((string)c.Attribute("kind") == "relationship")
					{
						if (owner is NSWindowController wc)
						{
							if (wc.Window == null)
								wc.Window = new NSWindow();
							wc.Window.ContentViewController = (NSViewController)Instantiate(dest);
						}
						break;
					}
					var info = new StoryboardSegueInfo { storyboard = this, identifier = (string)c.Attribute("identifier"), destination = dest, source = scene.root as NSViewController };
					if (owner != scene.root)
						owner.segueInfo = info;
					if (info.identifier != null && info.source != null)
						info.source.segues[info.identifier] = info;
					break;
			}
		}

		static void SetOutlet(NSObject owner, string name, NSObject value)
		{
			for (Type t = owner.GetType(); t != null; t = t.BaseType)
			{
				var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				var p = t.GetProperty(name, flags);
				if (p != null && p.CanWrite)
				{
					if (p.PropertyType.IsInstanceOfType(value))
						p.SetValue(owner, value);
					else
						Console.Error.WriteLine("storyboard: outlet " + name + " of " + owner.GetType().Name + " is " + p.PropertyType.Name + ", not " + value.GetType().Name);
					return;
				}
			}
			if (owner is NSViewController)
				Console.Error.WriteLine("storyboard: " + owner.GetType().Name + " has no outlet " + name);
		}
	}
}
