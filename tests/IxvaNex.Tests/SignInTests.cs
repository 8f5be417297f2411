/*
 * Each test feeds App.Run a script of user actions and checks the text it returns. Every "show"
 * line adds a dump of the window that starts with "WINDOW: ", so splitting on that marker leaves
 * the text before the first dump at index 0 and the dumps from index 1 on. "ALERT: " lines record
 * the messages shown to the user. The tests cover the nested folder tree and its tick boxes, how a
 * subfolder is matched to its parent, a refused sign-in, the checks on the form before connecting,
 * and stopping the folder analysis part way.
 */
using Xunit;

namespace IxvaNex.Tests
{
	// Signing in to the source mailbox and loading its folder tree.
	public class SignInTests
	{
		[Fact]
		public void SignInLoadsTheNestedTreeWithCountsAndTicksSpreadToTheParent()
		{
			var output = new App().Run(App.Lines(App.SignIn("alice"), new[] { "show", "tick Tab2Table INBOX (3)", "show", "click SelectSourceTab", "show" }));
			// The script has three "show" lines: the dump after sign-in, the dump after unticking
			// INBOX, and the dump on the source tab.
			var shows = output.Split("WINDOW: ");
			// Deeper indentation marks a child, so "2024" must sit directly under "Work". Each row
			// shows its message count.
			foreach (var row in new[] { "  [x] alice@example.com\n", "    [x] Work (1)\n      [x] 2024 (2)\n", "    [x] Sent (2)\n", "    [x] INBOX (3)\n" })
				Assert.Contains(row, shows[1]);
			// With one child unticked and the others still ticked, the account row shows the mixed
			// mark "[-]".
			foreach (var row in new[] { "  [-] alice@example.com\n", "    [x] Work (1)\n      [x] 2024 (2)\n", "    [x] Sent (2)\n", "    [ ] INBOX (3)\n" })
				Assert.Contains(row, shows[2]);
			Assert.Contains("ConnectionStatus (NSTextField) = Connected", shows[3]);
		}

		// erin has an "Acme" folder under Clients and under Suppliers, each with its own subfolder: unticking Clients
		// leaves out Clients' subfolders only.
		[Fact]
		public void ASubfolderSitsUnderItsOwnParentWhenTwoParentsShareAName()
		{
			// Only the Clients row is unticked here; the test then looks for both Acme subfolders
			// in the EML backup report.
			var output = new App().Run(App.Lines(App.SignIn("erin"), new[] { "tick Tab2Table Clients (0)" }, App.Backup("EML", App.NewFolder())));
			Assert.Contains("erin@example.com/Suppliers/Acme/Orders | 1 | 1 | 0 | Completed", output);
			Assert.DoesNotContain("erin@example.com/Clients/Acme/Invoices |", output);
		}

		[Fact]
		public void WrongPasswordGivesTheServersRefusalAndTheButtonIsUsableAgain()
		{
			// Only the first six lines of the sign-in script are kept. The test then waits for the
			// login button to read "Login" again before reading the status.
			var output = new App().Run(App.Lines(App.SignIn("alice", "wrong")[..6], new[] { "wait 90 LoginButton = Login", "click SelectSourceTab", "show" }));
			Assert.Contains("ALERT: Authentication failed |", output);
			Assert.Contains("ConnectionStatus (NSTextField) = Unable to connect.", output);
			Assert.Contains("LoginButton (NSButton) = Login\n", output);
		}

		[Fact]
		public void TheSourceFormIsCheckedBeforeTheSignIn()
		{
			// Each click of the login button comes after one more field is filled in, so each
			// click should raise the next check's alert in turn.
			var output = new App().Run("pick EmailSource Gmail", "click LoginButton",
				"type sourceemailText someone", "click LoginButton",
				"type sourcepassText secret", "click LoginButton",
				"pick EmailSource IMAP Server", "type sourceemailText someone@example.com", "click LoginButton", "show");
			Assert.Contains("ALERT: Email Address is missing |", output);
			Assert.Contains("ALERT: Password is missing |", output);
			// The alert text is matched exactly as the app spells it.
			Assert.Contains("ALERT: Incorret Email |", output);
			Assert.Contains("ALERT: IMAP host is missing |", output);
			Assert.Contains("LoginButton (NSButton) = Login\n", output);
		}

		[Fact]
		public void StopLoadingAbortsTheFolderAnalysis()
		{
			// Stop is clicked while the folder analysis is still running, and the test waits for
			// the status to report the abort.
			var output = new App().Run(App.Lines(App.SignIn("alice")[..6], new[] { "click stopLoad", "wait 30 LoadingStatus aborted", "show" }));
			Assert.Contains("ALERT: Are you sure to stop the loading process?", output);
			Assert.Contains("LoadingStatus (NSTextField) = Folder analysis is aborted.", output);
			// A folder row with its count should never appear once the analysis has been stopped.
			Assert.DoesNotContain("INBOX (3)", output);
		}
	}
}
