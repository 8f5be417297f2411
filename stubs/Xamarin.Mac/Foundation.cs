// Stand-in of the macOS host (AppKit/Foundation):
// the Foundation members the program calls (NSObject with the main-thread calls, NSString,
// notifications, NSUrl, NSBundle and the Register/Outlet/Action attributes).
using System;
using System.Collections.Generic;
using AppKit;

namespace Foundation
{
	[AttributeUsage(AttributeTargets.Class)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name) { Name = name; }
		public string Name { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class OutletAttribute : Attribute
	{
		public OutletAttribute() { }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ActionAttribute : Attribute
	{
		public ActionAttribute(string selector) { Selector = selector; }
		public string Selector { get; set; }
	}

	public class NSObject : IDisposable
	{
		// What the storyboard joined to this object (a control or menu item): its action and segue.
		internal string actionSelector;
		internal NSObject actionTarget;
		internal StoryboardSegueInfo segueInfo;

		public NSObject() { }
		/// <summary>
		/// The handle is ignored here, unlike Xamarin.Mac, where it is the native Objective-C
		/// object the instance wraps.
		/// </summary>
		protected internal NSObject(IntPtr handle) { }

		public virtual void AwakeFromNib() { }

		public void BeginInvokeOnMainThread(Action action) => Host.Post(action);

		public void InvokeOnMainThread(Action action) => Host.Send(action);

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) { }
	}

	public class NSString : NSObject
	{
		readonly string value;

		public NSString(string str) { value = str; }

		public override string ToString() => value;

		public static explicit operator NSString(string str) => str == null ? null : new NSString(str);
		public static implicit operator string(NSString str) => str?.value;
	}

	public class NSNotification : NSObject
	{
		/// <summary>
		/// Name and object are dropped, so a handler's notification carries neither, unlike
		/// Foundation's NSNotification, which exposes both.
		/// </summary>
		internal NSNotification(string name, NSObject obj) { }
	}

	public class NSNotificationCenter : NSObject
	{
		public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter();

		readonly List<(string name, Action<NSNotification> handler)> observers = new List<(string, Action<NSNotification>)>();

		public NSObject AddObserver(NSString aName, Action<NSNotification> notify)
		{
			lock (observers)
				observers.Add((aName, notify));
			return new NSObject();
		}

		// Observers run at once on the posting thread, as AppKit does.
		public void PostNotificationName(string aName, NSObject anObject)
		{
			List<Action<NSNotification>> handlers = new List<Action<NSNotification>>();
			lock (observers)
				foreach (var o in observers)
					if (o.name == aName)
						handlers.Add(o.handler);
			var n = new NSNotification(aName, anObject);
			foreach (var h in handlers)
				h(n);
		}

		internal void RemoveAll()
		{
			lock (observers)
				observers.Clear();
		}
	}

	public class NSUrl : NSObject
	{
		NSUrl(string path) { Path = path; }
		public static NSUrl FromFilename(string url) => new NSUrl(url);
		public string Path { get; }
		public string RelativePath => Path;
	}

	public class NSBundle : NSObject
	{
		public static NSBundle MainBundle { get; } = new NSBundle();
		/// <summary>
		/// A Resources folder under the program's base directory, not the app bundle's
		/// Contents/Resources.
		/// </summary>
		public string ResourcePath => System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
	}
}
