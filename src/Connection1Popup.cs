using AppKit;

namespace IxvaNex
{
	// The lost-connection sheet that the export shows over the window. Its answer is
	// ViewController.Connection1Alert's: Ok retries, Cancel ends the folder.
	public class Connection1Popup
	{
		ViewController owner;

		public Connection1Popup(ViewController owner)
		{
			this.owner = owner;
		}

		public void ShowSheet(NSWindow parent)
		{
			owner.Connection1Alert();
		}
	}
}
