using Foundation;

namespace IxvaNex
{
	partial class ActivationDialogue
	{
		[Outlet]
		AppKit.NSTextField emailAddress { get; set; }

		[Outlet]
		AppKit.NSTextField licenseKey { get; set; }

		[Action ("applyBtn:")]
		partial void applyBtn (Foundation.NSObject sender);

		[Action ("cancelBtn:")]
		partial void cancelBtn (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (emailAddress != null) {
				emailAddress.Dispose ();
				emailAddress = null;
			}

			if (licenseKey != null) {
				licenseKey.Dispose ();
				licenseKey = null;
			}
		}
	}
}
