/*
 * Backs an about dialog registered for Objective-C under its class name; as it appears it hides
 * its window's zoom button, and its close action asks the stored presenting controller to dismiss
 * it.
 */
using System;
using AppKit;
using Foundation;
using static IxvaNex.Constants;

namespace IxvaNex
{
    [Register ("AboutUsDialogue")]
    public class AboutUsDialogue : NSViewController
    {
        private NSViewController _presentor;

        public NSViewController Presentor
        {
            get
            {
                return _presentor;
            }
            set
            {
                _presentor = value;
            }
        }

        public AboutUsDialogue (IntPtr handle) : base (handle)
        {
		}

        [Action("clostBtn:")]
        void clostBtn(NSObject sender)
        {
            // Presentor has to be set before the close action fires.
            Presentor.DismissViewController(this);
        }

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();
			try
			{
				// Any exception is swallowed, so the dialog still appears.
				View.Window.StandardWindowButton(NSWindowButton.ZoomButton).Hidden = true;
			}
			catch { }
		}

		public override void ViewWillDisappear()
		{
			base.ViewWillDisappear();
		}

		void ReleaseDesignerOutlets ()
		{
		}
    }
}
