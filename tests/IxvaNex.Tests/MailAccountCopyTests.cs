using System.Collections.Generic;
using System.Linq;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using Xunit;

namespace IxvaNex.Tests
{
	// Copying the chosen folders into another mail account, the export type "IMAP" against the test server
	// (alice's mailbox into bob's).
	public class MailAccountCopyTests
	{
		static string[] Destination(string password, string host) => new[]
		{
			"pick exportType IMAP",
			"type emailAddress bob@example.com",
			"type passWord " + password,
			"type imaphostText " + host,
			"type imapPortText 10143",
			"click StartBackupButton",
		};

		// The subjects of each folder of the account, by full name; with delete, its MineNix_* folders are removed
		// first (the deepest first).
		static Dictionary<string, List<string>> Mailbox(string user, bool delete = false)
		{
			using (var client = new ImapClient())
			{
				client.Connect("127.0.0.1", 10143, SecureSocketOptions.None);
				client.Authenticate(user + "@example.com", user + "-pass");
				var folders = client.GetFolders(client.PersonalNamespaces[0]).Where(f => f.Exists).ToList();
				if (delete)
				{
					foreach (var f in folders.Where(f => f.FullName.StartsWith("MineNix_")).OrderByDescending(f => f.FullName.Length))
						f.Delete();
					folders = client.GetFolders(client.PersonalNamespaces[0]).Where(f => f.Exists).ToList();
				}
				var result = new Dictionary<string, List<string>>();
				foreach (var f in folders)
				{
					f.Open(FolderAccess.ReadOnly);
					result[f.FullName] = f.Count == 0 ? new List<string>() : f.Fetch(0, -1, MessageSummaryItems.Envelope).Select(m => m.Envelope.Subject).OrderBy(s => s).ToList();
					f.Close();
				}
				client.Disconnect(true);
				return result;
			}
		}

		[Fact]
		public void CopiesEachFolderIntoAMineNixFolderOfTheDestination()
		{
			Mailbox("bob", delete: true);
			string output = new App().Run(App.Lines(App.SignIn("alice"), Destination("bob-pass", "127.0.0.1"), new[] { "wait 120 StopExport View Report", "show" }));

			Assert.Contains("alice@example.com/INBOX | 3 | 3 | 0 | Completed", output);
			var bob = Mailbox("bob");
			string root = Assert.Single(bob.Keys, k => !k.Contains('/') && k.StartsWith("MineNix_"));
			var alice = Mailbox("alice");
			Assert.Equal(new[] { "INBOX", "Sent", "Work", "Work/2024" }, alice.Keys.OrderBy(k => k));
			foreach (var folder in alice)
				Assert.Equal(folder.Value, bob[root + "/" + folder.Key]);
			Assert.Empty(bob["INBOX"]);
		}

		// The checks before the copy (password, host) and a refused sign-in to the destination, which creates nothing.
		[Fact]
		public void RefusesMissingFieldsAndAWrongPasswordWithoutCreatingAFolder()
		{
			Mailbox("bob", delete: true);
			string output = new App().Run(App.Lines(App.SignIn("alice"), Destination("", "127.0.0.1"), Destination("bob-pass", ""), Destination("wrong-pass", "127.0.0.1"), new[] { "wait 30 LoadingStatus Unable to connect." }));

			Assert.Equal(new[] { "Password not entered", "Missing Host", "Authentication failed" }, output.Split('\n').Where(l => l.StartsWith("ALERT: ")).Select(l => l.Substring(7, l.IndexOf(" |") - 7)));
			Assert.DoesNotContain(Mailbox("bob").Keys, k => k.StartsWith("MineNix_"));
		}
	}
}
