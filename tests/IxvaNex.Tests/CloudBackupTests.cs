/*
 * Tests the cloud exports from end to end. The Google Drive test starts a local Google server
 * process on a free port and points the program at it through an environment variable. It drives
 * the authorise controls and backs up alice's mailbox through a staging folder. The Dropbox test
 * points the program at an account folder instead. Both tests check the uploaded result through
 * AssertUploaded. The last test calls DropBox.StartDropBoxSaving inside the test process and
 * counts the failure notifications it posts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Foundation;
using Xunit;

namespace IxvaNex.Tests
{
	// Authorising Google Drive (against the stand-in server) and Dropbox (its account folder), the backup of
	// alice's mailbox uploaded as .eml, and a failed upload.
	public class CloudBackupTests
	{
		/// <summary>
		/// Report lines expected for alice's four folders, each with the folder, three counts and
		/// the status.
		/// </summary>
		static readonly string[] Rows =
		{
			"alice@example.com/Sent | 2 | 2 | 0 | Completed",
			"alice@example.com/Work | 1 | 1 | 0 | Completed",
			"alice@example.com/Work/2024 | 2 | 2 | 0 | Completed",
			"alice@example.com/INBOX | 3 | 3 | 0 | Completed",
		};

		// Every message of alice's as an .eml in the account's run folder, nothing left in the local staging folder,
		// and the report counting each upload.
		static void AssertUploaded(string output, string account, string staging)
		{
			foreach (string row in Rows)
				Assert.Contains(row, output);
			// The account or store must hold exactly one run folder, so any second run left there
			// fails the test.
			string run = Assert.Single(Directory.GetDirectories(account));
			// This gives strings such as "Work/2024:2". GetFiles looks only at the folder itself,
			// so Work counts 1 and leaves out the two messages in Work/2024.
			string Count(string sub) => sub + ":" + Directory.GetFiles(Path.Combine(run, sub), "*.eml").Length;
			Assert.Equal(new[] { "INBOX:3", "Sent:2", "Work:1", "Work/2024:2" }, new[] { "INBOX", "Sent", "Work", "Work/2024" }.Select(Count));
			// AllDirectories makes a file left in any staging subfolder fail the test as well.
			Assert.Empty(Directory.GetFiles(staging, "*", SearchOption.AllDirectories));
		}

		[Fact]
		public void GoogleDriveAuthorisesAProfileAndUploadsTheBackup()
		{
			// Port 0 lets the OS pick a free port. The listener is stopped again so the server
			// process can bind that same port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string store = App.NewFolder(), staging = App.NewFolder();
			using (var server = Process.Start(new ProcessStartInfo("dotnet", "GoogleServer.dll " + port + " \"" + store + "\"") { WorkingDirectory = App.Dir, RedirectStandardOutput = true }))
			{
				try
				{
					// Blocks until the server writes its first line, so the program is not started
					// before the server has said anything.
					server.StandardOutput.ReadLine();
					var app = new App();
					app.Env["IXVANEX_GOOGLE_SERVER"] = "http://127.0.0.1:" + port + "/";
					// The first Authorise is clicked with no profile, which gives the "Enter
					// profile" alert checked below. The profile is then typed and authorised.
					// After AuthReset, the same profile is picked from the combo before the
					// backup.
					string output = app.Run(App.Lines(App.SignIn("alice"), new[]
					{
						"pick exportType GoogleDrive",
						"click Authorise",
						"type AuthCombo me@example.com",
						"click Authorise",
						"show",
						"click AuthReset",
						"pick AuthCombo me@example.com",
					}, App.Backup("GoogleDrive", staging)));

					Assert.Contains("ALERT: Enter profile", output);
					Assert.Contains("Authorise (NSButton) = Authorize GoogleDrive (disabled)", output);
					Assert.DoesNotContain("ERROR:", output);
					// Authorising leaves exactly one token file, and its name begins with the
					// profile followed by "___".
					string token = Assert.Single(Directory.GetFiles(Path.Combine(app.Home, "IxvaNex", "GoogleDriveTokens")));
					Assert.StartsWith("me@example.com___", Path.GetFileName(token));
					AssertUploaded(output, store, staging);
				}
				finally
				{
					// Killing the whole process tree in finally stops the server even when an
					// assertion above has failed.
					server.Kill(true);
				}
			}
		}

		[Fact]
		public void DropboxAuthorisesAndUploadsTheBackup()
		{
			string account = App.NewFolder(), staging = App.NewFolder();
			var app = new App();
			// The Dropbox export uses this folder as the account.
			app.Env["IXVANEX_DROPBOX_DIR"] = account;
			string output = app.Run(App.Lines(App.SignIn("alice"), new[] { "pick exportType Dropbox", "click Authorise", "show" }, App.Backup("Dropbox", staging)));

			Assert.Contains("Authorise (NSButton) = Authorize Dropbox (disabled)", output);
			AssertUploaded(output, account, staging);
		}

		// The final upload of a folder with no access granted: each file is kept as <file>.failed and each
		// failure is posted for the report.
		[Fact]
		public void AFailedUploadIsRenamedToFailed()
		{
			string staging = App.NewFolder();
			Directory.CreateDirectory(Path.Combine(staging, "INBOX"));
			File.WriteAllText(Path.Combine(staging, "a.eml"), "Subject: a\r\n\r\na\r\n");
			File.WriteAllText(Path.Combine(staging, "INBOX", "b.eml"), "Subject: b\r\n\r\nb\r\n");
			int failed = 0;
			// The handler counts each failure post. Interlocked keeps the count correct if posts
			// arrive from more than one thread.
			NSNotificationCenter.DefaultCenter.AddObserver((NSString)"UpdateFailedProgressBarFromGDThread1", n => Interlocked.Increment(ref failed));
			// These static settings are made in this same process before StartDropBoxSaving is
			// called, with no child program involved.
			Constants.DAccessCode = "none";
			Constants.PathForDropBox = staging;
			Constants.iLastUpload = 1;
			DropBox.StartDropBoxSaving();

			// Ordinal order puts "INBOX/b.eml.failed" before "a.eml.failed" because 'I' (73) sorts
			// before 'a' (97). The subfolder's file must be renamed too.
			Assert.Equal(new[] { "INBOX/b.eml.failed", "a.eml.failed" }, Directory.GetFiles(staging, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(staging, f)).OrderBy(f => f, StringComparer.Ordinal));
			// The count expects one post for each of the two files.
			Assert.Equal(2, failed);
		}
	}
}
