/*
 * Each test drives the window through a script without signing in, then checks each "WINDOW: "
 * dump for the fields it should and should not show. The tests cover the source choice and the
 * reset, the export panels that change with the export type, the browse panel, the filter boxes
 * and date popups, the activation and about sheets, and the links.
 */
using System.Linq;
using Xunit;

namespace IxvaNex.Tests
{
	// The window a user sees and works before any sign-in.
	public class WindowTests
	{
		/// <summary>
		/// Returns the last line that starts with the prefix, or null when there is none. A field
		/// can match more than one line, and the last match wins.
		/// </summary>
		static string Line(string output, string prefix) => output.Split('\n').LastOrDefault(l => l.StartsWith(prefix));

		[Fact]
		public void SourceChoiceResetExportPanelsBrowseAndActivationDialogue()
		{
			// The "panel" line supplies this folder as the answer to the browse panel that the
			// next click opens.
			var dest = App.NewFolder();
			var output = new App().Run(
				"pick EmailSource IMAP Server", "type sourcehostText imap.example.com", "type sourceportText 143", "show",
				"click ResetButton", "show",
				"pick EmailSource Gmail", "show",
				"click StartBackupTab", "pick exportType PDF", "panel " + dest, "click browseButtonClick:", "show",
				"pick exportType IMAP", "show",
				"click ActLic", "show");
			var shows = output.Split("WINDOW: ");
			// Six "show" lines give seven parts: the text before the first dump, then one part per
			// dump.
			Assert.Equal(7, shows.Length);
			Assert.StartsWith("IxvaNex Email Backup (Demo Version)", shows[1]);
			Assert.Contains("sourcehostText (NSTextField) = imap.example.com", shows[1]);
			Assert.Contains("sourceportText (NSTextField) = 143", shows[1]);
			// After the reset the host field is empty and the port goes back to 993.
			Assert.Contains("sourcehostText (NSTextField) = \n", shows[2]);
			Assert.Contains("sourceportText (NSTextField) = 993", shows[2]);
			// Choosing Gmail hides the host and port fields.
			Assert.DoesNotContain("sourcehostText", shows[3]);
			Assert.DoesNotContain("sourceportText", shows[3]);
			// PDF export shows the chosen folder and the file name popup, but not the IMAP fields.
			Assert.Contains("destPath (NSTextField) = " + dest, shows[4]);
			Assert.Contains("fileNames (NSPopUpButton)", shows[4]);
			Assert.DoesNotContain("imaphostText", shows[4]);
			Assert.Contains("imaphostText (NSTextField)", shows[5]);
			Assert.Contains("emailAddress (NSTextField)", shows[5]);
			Assert.DoesNotContain("destPath", shows[5]);
			Assert.Contains("SHEET: ActivationDialogue", shows[6]);
			Assert.Contains("licenseKey (NSTextField)", shows[6]);
		}

		[Fact]
		public void FilterAndSelectiveFolderBoxesAndDatePopups()
		{
			// The day 31 is picked before February, so choosing the month has to bring the day
			// into range.
			var output = new App().Run(
				"click StartBackupTab", "check Filters on", "check SelectiveMailFolders on",
				"pick fromyear 2023", "pick fromdate 31", "pick frommonth Feb", "show",
				"check Filters off", "check SelectiveMailFolders off", "show");
			var shows = output.Split("WINDOW: ");
			Assert.Contains("datefilter (NSButton)", shows[1]);
			Assert.Contains("onlyExportSent (NSButton) = [off] Only export sent items\n", shows[1]);
			// 2023 is not a leap year, so the day is lowered from 31 to 28.
			Assert.Equal("fromdate (NSPopUpButton) = 28", Line(shows[1], "fromdate "));
			Assert.DoesNotContain("datefilter", shows[2]);
			// Unticking the selective box leaves the sent-items option listed but disabled.
			Assert.Contains("onlyExportSent (NSButton) = [off] Only export sent items (disabled)", shows[2]);
		}

		[Fact]
		public void AboutDialogueAndLinksReachTheOpener()
		{
			var app = new App();
			var output = app.Run("click aboutus", "show", "click clostBtn:", "click helpBtn:", "click supportBtn:",
				"click buyBtn:", "pick EmailSource Gmail", "click firstHelp", "show");
			var shows = output.Split("WINDOW: ");
			Assert.Contains("SHEET: AboutUsDialogue", shows[1]);
			Assert.DoesNotContain("SHEET:", shows[2]);
			Assert.DoesNotContain("ERROR", output);
			// The link addresses are read from app.Errors rather than from the output, while the
			// output itself must hold no "ERROR".
			foreach (var url in new[] { "www.minenix.example/email-backup/", "www.minenix.example/support.html", "www.softvendor.example/purchase/", Constants.GMAIL_HELP_LINK })
				Assert.Contains(url, app.Errors);
		}
	}
}
