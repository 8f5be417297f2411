using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using Xunit;

namespace IxvaNex.Tests
{
	// Start Backup to local files (EML, EMLx, MSG, HTML, MHT, MBOX, CSV, Thunderbird) against alice's
	// mailbox on the test IMAP server, with the filters, the selective-folder options, Stop and the trial limit.
	public class LocalFileBackupTests
	{
		// alice's messages: folder, subject, a line of the body.
		public static readonly (string Folder, string Subject, string Body)[] Alice =
		{
			("INBOX", "Project kickoff agenda", "The kickoff is on Thursday."),
			("INBOX", "Quarterly report attached", "Please find the quarterly report attached."),
			("INBOX", "Photos from the trip", "Here is the"),
			("Sent", "Re: Project kickoff agenda", "Thursday works for me."),
			("Sent", "Invoice for February", "The invoice for February is attached."),
			("Work", "Team offsite plan", "We meet at the harbour on"),
			("Work/2024", "Budget 2024 draft", "Draft budget attached, comments welcome."),
			("Work/2024", "Release checklist", "Checklist for the release:"),
		};

		// Runs a backup of alice's whole mailbox; returns the program's output and the run folder.
		public static (string Output, string Run, App App) BackUp(string type, params string[] options)
		{
			var app = new App();
			string dest = App.NewFolder();
			string output = app.Run(App.Lines(App.SignIn("alice"), options, App.Backup(type, dest)));
			Assert.Contains("ALERT: Conversion Completed", output);
			return (output, App.RunFolder(dest), app);
		}

		// The saved file of a message under the default name pattern "Subject-Date[n].ext".
		public static string FileOf(string run, (string Folder, string Subject, string Body) m, string ext) =>
			Directory.GetFiles(Path.Combine(run, m.Folder), "*" + ext).Single(f => Path.GetFileName(f).StartsWith(m.Subject + "-"));

		internal static void AssertReport(string output)
		{
			foreach (var row in new[] { "INBOX | 3 | 3", "Sent | 2 | 2", "Work | 1 | 1", "Work/2024 | 2 | 2" })
				Assert.Contains("alice@example.com/" + row + " | 0 | Completed |", output);
		}

		[Theory]
		[InlineData("EML")]
		[InlineData("EMLx")]
		[InlineData("MSG")]
		public void MessageFilesParseBackInTheMailboxTree(string type)
		{
			var (output, run, app) = BackUp(type);
			string ext = "." + type.ToLower();
			Assert.Equal(8, Directory.GetFiles(run, "*" + ext, SearchOption.AllDirectories).Length);
			foreach (var m in Alice)
			{
				var message = Read(FileOf(run, m, ext), type);
				Assert.Equal(m.Subject, message.Subject);
				Assert.Contains(m.Body, message.Body);
			}
			Assert.Equal(new[] { "report.csv" }, Read(FileOf(run, Alice[1], ext), type).Attachments);
			AssertReport(output);
			string log = File.ReadAllText(Path.Combine(app.Desktop, "MineNix", "EmailBackup", "SavingLog.txt"));
			Assert.Contains("Folder: Work/2024\nMessages Starting Point: 1\nConverted Messages Count: 2\nFailed Messages Count: 0\nTotal Messages: 2", log);
			Assert.Contains("Total Messages Converted : 8", log);
			Assert.Contains("Conversion completed successfully", log);
		}

		// A saved message in its own format: EML as MIME; EMLx as its length line, that many bytes of MIME and a
		// property list; MSG as Outlook's compound file.
		static (string Subject, string Body, string[] Attachments) Read(string file, string type)
		{
			if (type == "MSG")
				using (var msg = new MsgReader.Outlook.Storage.Message(file))
					return (msg.Subject, msg.BodyText + msg.BodyHtml, msg.Attachments.OfType<MsgReader.Outlook.Storage.Attachment>().Select(a => a.FileName).ToArray());
			byte[] data = File.ReadAllBytes(file);
			int start = 0, length = data.Length;
			if (type == "EMLx")
			{
				start = Array.IndexOf(data, (byte)'\n') + 1;
				length = int.Parse(System.Text.Encoding.ASCII.GetString(data, 0, start));
				Assert.Contains("<plist version=\"1.0\">", System.Text.Encoding.UTF8.GetString(data, start + length, data.Length - start - length));
			}
			var message = MimeMessage.Load(new MemoryStream(data, start, length));
			return (message.Subject, message.TextBody ?? message.HtmlBody, message.Attachments.Select(a => a.ContentDisposition.FileName).ToArray());
		}

		[Theory]
		[InlineData("HTML")]
		[InlineData("MHT")]
		public void PagesHoldTheBodyWithTheAttachmentsBeside(string type)
		{
			var (output, run, _) = BackUp(type);
			Assert.Equal(8, Directory.GetFiles(run, "*." + type.ToLower(), SearchOption.AllDirectories).Length);
			foreach (var m in Alice)
				Assert.Contains(m.Body, File.ReadAllText(FileOf(run, m, "." + type.ToLower())));
			Assert.Equal("quarter,revenue\nQ1,1200\nQ2,1350\n", File.ReadAllText(Path.Combine(run, "INBOX", "Attachments", "report.csv")));
			Assert.True(File.Exists(Path.Combine(run, "INBOX", "Attachments", "notes.txt")));
			Assert.True(File.Exists(Path.Combine(run, "Work", "2024", "Attachments", "budget.csv")));
			AssertReport(output);
		}

		// One mailbox file per folder: MBOX as <folder>/<name>.mbox, Thunderbird as <name> beside <name>.sbd.
		[Theory]
		[InlineData("MBOX", "INBOX/INBOX.mbox", "Sent/Sent.mbox", "Work/Work.mbox", "Work/2024/2024.mbox")]
		[InlineData("Thunderbird", "INBOX", "Sent", "Work", "Work.sbd/2024")]
		public void MailboxFilePerFolder(string type, string inbox, string sent, string work, string work2024)
		{
			var (output, run, _) = BackUp(type);
			var files = new[] { inbox, sent, work, work2024 };
			var folders = new[] { "INBOX", "Sent", "Work", "Work/2024" };
			for (int i = 0; i < 4; i++)
			{
				var subjects = new List<string>();
				using (var stream = File.OpenRead(Path.Combine(run, files[i])))
				{
					var parser = new MimeParser(stream, MimeFormat.Mbox);
					while (!parser.IsEndOfStream)
						subjects.Add(parser.ParseMessage().Subject);
				}
				Assert.Equal(Alice.Where(m => m.Folder == folders[i]).Select(m => m.Subject).OrderBy(s => s), subjects.OrderBy(s => s));
			}
			// mboxrd: a body line starting "From " or ">From " gets one more '>'.
			Assert.Contains("\n>From the top: tests, notes, tag.\n>>From here on, ship it.\n", File.ReadAllText(Path.Combine(run, work2024)));
			AssertReport(output);
		}

		[Fact]
		public void CsvHasAHeaderAndARowPerMessage()
		{
			var (output, run, _) = BackUp("CSV");
			string csv = File.ReadAllText(Path.Combine(run, "INBOX", "INBOX.csv"));
			var rows = Records(csv);
			Assert.Equal(new[] { "Date", "Subject", "Body", "From:", "To:", "CC:", "Attachments:", "Attachments Path:" }, rows[0]);
			Assert.Equal(new[] { "Project kickoff agenda", "Quarterly report attached", "Photos from the trip" }, rows.Skip(1).Select(r => r[1]));
			Assert.Equal("erin@example.net", rows[2][3]);
			Assert.Contains("report.csv", rows[2][6]);
			Assert.True(File.Exists(Path.Combine(rows[2][7], "report.csv")));
			Assert.Equal(3, Records(File.ReadAllText(Path.Combine(run, "Work", "2024", "2024.csv"))).Count);
			AssertReport(output);
		}

		// The fields of each CSV record, quotes honoured (a quoted body may hold line breaks).
		static List<string[]> Records(string csv)
		{
			var records = new List<string[]>();
			var fields = new List<string>();
			var field = new System.Text.StringBuilder();
			bool quoted = false;
			for (int i = 0; i < csv.Length; i++)
			{
				char c = csv[i];
				if (quoted && c == '"' && i + 1 < csv.Length && csv[i + 1] == '"') { field.Append('"'); i++; }
				else if (c == '"') quoted = !quoted;
				else if (!quoted && c == ',') { fields.Add(field.ToString()); field.Clear(); }
				else if (!quoted && (c == '\r' || c == '\n'))
				{
					if (c == '\r' && i + 1 < csv.Length && csv[i + 1] == '\n') i++;
					fields.Add(field.ToString()); field.Clear(); records.Add(fields.ToArray()); fields.Clear();
				}
				else if (c != '\uFEFF') field.Append(c);
			}
			fields.Add(field.ToString());
			records.Add(fields.ToArray());
			return records;
		}

		// Each filter alone keeps only the one message it matches. The date range includes its start (Mar 20,
		// "Photos from the trip") and excludes its end (Apr 5, "Team offsite plan").
		[Theory]
		[InlineData("Quarterly report attached", "check fromfilter on", "type fromfiltertext ERIN@example")]
		[InlineData("Photos from the trip", "check datefilter on", "pick fromdate 20", "pick frommonth Mar", "pick fromyear 2024", "pick todate 5", "pick tomonth Apr", "pick toyear 2024")]
		[InlineData("Invoice for February", "check subjectfilter on", "type subjectfiltertext invoice")]
		[InlineData("Re: Project kickoff agenda", "check subjectfilter on", "type subjectfiltertext re: project")]
		public void FilterSavesOnlyTheMatchingMessage(string subject, params string[] filter)
		{
			var (output, run, _) = BackUp("EML", new[] { "check Filters on" }.Concat(filter).ToArray());
			string saved = Directory.GetFiles(run, "*.eml", SearchOption.AllDirectories).Single();
			Assert.Equal(subject, MimeMessage.Load(saved).Subject);
		}

		// Only sent items, without body and attachments; the name pattern picked ("Date (YYYY-MM-DD)-From-Subject").
		[Fact]
		public void SelectiveFoldersKeepOnlySentHeadersUnderThePickedName()
		{
			var (output, run, _) = BackUp("EML", "check SelectiveMailFolders on", "check onlyExportSent on", "check excludeBodyAttachments on",
				"pick exportType EML", "pick fileNames Date (YYYY-MM-DD)-From-Subject");
			var files = Directory.GetFiles(run, "*.eml", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(run, f)).OrderBy(f => f);
			Assert.Equal(new[] { "Sent/2024-01-09-alice@example.com-Re: Project kickoff agenda[0].eml", "Sent/2024-02-15-alice@example.com-Invoice for February[1].eml" }, files);
			var invoice = MimeMessage.Load(Path.Combine(run, files.Last()));
			Assert.Equal("Invoice for February", invoice.Subject);
			Assert.Empty(invoice.Attachments);
			Assert.True(string.IsNullOrWhiteSpace(invoice.TextBody));
			Assert.Contains("alice@example.com/Sent | 2 | 2 | 0 | Completed |", output);
		}

		[Fact]
		public void TrialStopsAt25Messages()
		{
			var app = new App();
			string dest = App.NewFolder();
			string output = app.Run(App.Lines(App.SignIn("carol"), App.Backup("EML", dest)));
			Assert.Equal(25, Directory.GetFiles(App.RunFolder(dest), "*.eml", SearchOption.AllDirectories).Length);
			Assert.Contains("carol@example.com/INBOX | 30 | 25 | 0 | Completed |", output);
			Assert.Contains("ALERT: Trial Version | Demo version will only convert first 25 emails.", output);
		}

		[Fact]
		public void StopAbortsTheRun()
		{
			var app = new App();
			string dest = App.NewFolder();
			var lines = App.Lines(App.SignIn("alice"), App.Backup("EML", dest)).ToList();
			lines.Insert(lines.IndexOf("click StartBackupButton") + 1, "click StopExport");
			string output = app.Run(lines.ToArray());
			Assert.Contains("ALERT: Conversion Aborted | Email Backup process is aborted.", output);
			Assert.DoesNotContain("Conversion Completed", output);
			Assert.True(Directory.GetFiles(App.RunFolder(dest), "*.eml", SearchOption.AllDirectories).Length < 8);
			Assert.Contains("Conversion aborted.", File.ReadAllText(Path.Combine(app.Desktop, "MineNix", "EmailBackup", "SavingLog.txt")));
		}

		// The backup's own sign-in fails (the password was changed on the server after the tree was loaded): the
		// lost-connection sheet is shown and the run ends there.
		[Fact]
		public void FailedSignInOfTheBackupShowsTheLostConnectionSheet()
		{
			string users = Path.Combine(Environment.GetEnvironmentVariable("IMAP_DIR") ?? "/tmp/ixvanex-imap", "users");
			string accounts = File.ReadAllText(users);
			try
			{
				string dest = App.NewFolder();
				string output = new App().Run(App.Lines(App.SignIn("dave"), new[] { "show" }), "Analysis Complete.",
					() => Replace(users, accounts.Replace("dave-pass", "changed")),
					new[] { "pick exportType EML", "panel " + dest, "click browseButtonClick:", "click StartBackupButton", "wait 10 StopExport View Report" });
				Assert.Contains("ALERT: Connection lost | Connection lost. Please make sure your system is connected to internet.", output);
				Assert.Empty(Directory.GetFiles(dest, "*", SearchOption.AllDirectories));
			}
			finally
			{
				Replace(users, accounts);
			}
		}

		// The server reads its accounts file while other tests sign in, so it is replaced whole; it reads it again at most
		// once a second, so this waits until the server answers dave with the new password.
		static void Replace(string file, string text)
		{
			File.WriteAllText(file + ".new", text);
			File.Move(file + ".new", file, true);
			string password = text.Contains("dave-pass") ? "dave-pass" : "changed";
			for (int i = 0; i < 50; i++)
			{
				using (var client = new MailKit.Net.Imap.ImapClient())
				{
					client.Connect("127.0.0.1", 10143, MailKit.Security.SecureSocketOptions.None);
					try
					{
						client.Authenticate("dave@example.com", password);
						return;
					}
					catch (MailKit.Security.AuthenticationException)
					{
						System.Threading.Thread.Sleep(200);
					}
				}
			}
		}
	}
}
