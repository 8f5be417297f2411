/*
 * Each full-backup test runs the program through BackUp, which comes from LocalFileBackupTests
 * along with Alice, FileOf and AssertReport. It then reads the output back with a library for that
 * format: Aspose for PST, System.IO.Compression for the OLM archive and the DOC package, and
 * PdfPig for PDF. Each of those tests ends with AssertReport on the run's report rows. Two OLM
 * tests instead call ViewController.CreateOLMFile and CreateXMLFile directly in this process, with
 * no program run.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Aspose.Email.Storage.Pst;
using UglyToad.PdfPig;
using Xunit;
using static IxvaNex.Tests.LocalFileBackupTests;

namespace IxvaNex.Tests
{
	// Start Backup to PST, OLM, PDF, DOC and TXT against alice's mailbox on the test IMAP server.
	public class DocumentBackupTests
	{
		[Fact]
		public void PstHoldsTheFolderTreeAndEachMessage()
		{
			// BackUp has already asserted "Conversion Completed" and found exactly one run folder.
			var (output, run, _) = BackUp("PST");
			var root = PersonalStorage.FromFile(Directory.GetFiles(run, "*-MineNix.pst").Single()).RootFolder;
			// Only the top level is listed here. Work/2024 sits under Work, so three folders are
			// expected.
			Assert.Equal(new[] { "INBOX", "Sent", "Work" }, root.SubFolders.Select(f => f.DisplayName).OrderBy(n => n));
			var work2024 = root.GetSubFolder("Work").SubFolders.Single();
			Assert.Equal("2024", work2024.DisplayName);
			// A folder's Messages are only its own, so Work must hold just "Team offsite plan".
			// The two Work/2024 messages are checked separately below.
			foreach (var folder in new[] { "INBOX", "Sent", "Work" })
				Assert.Equal(Alice.Where(m => m.Folder == folder).Select(m => m.Subject).OrderBy(s => s), root.GetSubFolder(folder).Messages.Select(m => m.Subject).OrderBy(s => s));
			Assert.Equal(new[] { "Budget 2024 draft", "Release checklist" }, work2024.Messages.Select(m => m.Subject).OrderBy(s => s));
			Assert.Contains("Checklist for the release:", work2024.Messages.Single(m => m.Subject == "Release checklist").TextBody);
			// The attachment must survive with its original file name in the PST message.
			Assert.Equal("report.csv", root.GetSubFolder("INBOX").Messages.Single(m => m.Subject == "Quarterly report attached").Attachments.Single().ContentDisposition.FileName);
			AssertReport(output);
		}

		// CreateXMLFile fills a message XML per message and CreateOLMFile packs them into a ZIP archive that
		// System.IO.Compression reads back, each entry with its content's CRC-32.
		[Fact]
		public void OlmArchiveHoldsAMessageXmlPerMessage()
		{
			var (output, run, _) = BackUp("OLM");
			// The OLM run leaves only files in the run folder and no subfolders.
			Assert.Empty(Directory.GetDirectories(run));
			using (var zip = ZipFile.OpenRead(Directory.GetFiles(run, "Outlook for Mac Archive_*.olm").Single()))
			{
				// Entries of length 0, such as folder entries, are skipped. The rest map from path
				// to their text.
				var content = zip.Entries.Where(e => e.Length > 0).ToDictionary(e => e.FullName, e => new StreamReader(e.Open()).ReadToEnd());
				// Message XMLs are recognised by the "message_" prefix of their file name. The
				// email element of each is kept.
				var messages = content.Where(e => Path.GetFileName(e.Key).StartsWith("message_")).Select(e => XDocument.Parse(e.Value).Root.Element("email")).ToList();
				// 8 is the number of messages in Alice.
				Assert.Equal(8, messages.Count);
				foreach (var m in Alice)
				{
					// Single requires each subject to appear in exactly one message XML.
					var email = messages.Single(x => (string)x.Element("OPFMessageCopySubject") == m.Subject);
					Assert.Contains("@example.", (string)email.Element("OPFMessageCopyFromAddresses").Element("emailAddress").Attribute("OPFContactEmailAddressAddress"));
					// A missing element casts to a null string, and concatenating null gives "".
					// The body may therefore be in either the plain or the HTML element.
					Assert.Contains(m.Body, (string)email.Element("OPFMessageCopyBody") + (string)email.Element("OPFMessageCopyHTMLBody"));
				}
				var report = messages.Single(x => (string)x.Element("OPFMessageCopySubject") == "Quarterly report attached");
				Assert.Equal("erin@example.net", (string)report.Element("OPFMessageCopyFromAddresses").Element("emailAddress").Attribute("OPFContactEmailAddressAddress"));
				// The attachment URL is a path inside the archive. content[url] throws if no entry
				// has that name.
				string url = (string)report.Element("OPFMessageCopyAttachmentList").Element("messageAttachment").Attribute("OPFAttachmentURL");
				Assert.Equal("quarter,revenue\nQ1,1200\nQ2,1350\n", content[url]);
				Assert.Contains(content.Keys, k => k.EndsWith("/com.microsoft.__Attachments/budget.csv"));
				// Each stored CRC must equal the one Crc computes for the decoded text. This also
				// requires the text to re-encode to the same bytes.
				foreach (var entry in zip.Entries.Where(e => e.Length > 0))
					Assert.Equal(Crc(content[entry.FullName]), entry.Crc32);
			}
			AssertReport(output);
		}

		// A hidden folder is packed as a folder, and an entry that can't be read is left out whole, so the archive
		// still opens with every other entry.
		[Fact]
		public void OlmPackingKeepsHiddenFoldersAndSkipsAnUnreadableEntry()
		{
			// The archive is written in a separate folder, so it is not inside the tree being
			// packed.
			string dir = App.NewFolder(), olm = Path.Combine(App.NewFolder(), "a.olm");
			Directory.CreateDirectory(Path.Combine(dir, "Local", ".hidden"));
			File.WriteAllText(Path.Combine(dir, "Local", ".hidden", "m.xml"), "<emails/>");
			// This is a link to a path that does not exist, which gives the entry that cannot be
			// read.
			File.CreateSymbolicLink(Path.Combine(dir, "Local", "gone.xml"), Path.Combine(dir, "missing"));
			File.WriteAllText(Path.Combine(dir, "Local", "z.xml"), "<email/>");
			ViewController.CreateOLMFile(dir, olm);
			using (var zip = ZipFile.OpenRead(olm))
			{
				// Folder entries end in "/". In ordinal order "Local/" comes first as a prefix,
				// and ".hidden" ('.' 46) sorts before "z.xml" ('z' 122). gone.xml must be absent.
				Assert.Equal(new[] { "Local/", "Local/.hidden/", "Local/.hidden/m.xml", "Local/z.xml" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n, System.StringComparer.Ordinal));
				// The entry after the unreadable one must still be complete.
				Assert.Equal("<email/>", new StreamReader(zip.GetEntry("Local/z.xml").Open()).ReadToEnd());
			}
		}

		// The subject, the names and the addresses are escaped in the message XML.
		[Fact]
		public void OlmMessageXmlEscapesTheMessagesText()
		{
			// The names and the subject carry quotes, ampersands and angle brackets, the
			// characters XML escaping must handle.
			var mime = new MimeKit.MimeMessage(new[] { new MimeKit.MailboxAddress("Tom \"T\" & Co", "tom@example.com") }, new[] { new MimeKit.MailboxAddress("<Ann>", "ann@example.com") }, "Q&A <draft>", new MimeKit.TextPart("plain") { Text = "Fish & chips" });
			var data = new MemoryStream();
			mime.WriteTo(data);
			data.Position = 0;
			// The MIME written by MimeKit is loaded with Aspose, because CreateXMLFile takes an
			// Aspose MailMessage together with its MapiMessage.
			var message = Aspose.Email.MailMessage.Load(data);
			string xml = Path.Combine(App.NewFolder(), "message_1.xml");
			ViewController.CreateXMLFile(message, Aspose.Email.Mapi.MapiMessage.FromMailMessage(message, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat), xml, Path.GetDirectoryName(xml));
			var email = XDocument.Load(xml).Root.Element("email");
			// XDocument.Load above would already throw if any of this text had been written
			// unescaped.
			Assert.Equal("Q&A <draft>", (string)email.Element("OPFMessageCopySubject"));
			Assert.Equal("Tom \"T\" & Co", (string)email.Element("OPFMessageCopyFromAddresses").Element("emailAddress").Attribute("OPFContactEmailAddressName"));
			Assert.Equal("<Ann>", (string)email.Element("OPFMessageCopyToAddresses").Element("emailAddress").Attribute("OPFContactEmailAddressName"));
		}

		[Fact]
		public void PdfPerMessageWithBodyAttachmentsAndTrialWatermark()
		{
			var (output, run, _) = BackUp("PDF");
			// AllDirectories counts PDFs in every folder. Attachments are embedded in the PDFs, so
			// only the 8 messages are counted.
			Assert.Equal(8, Directory.GetFiles(run, "*.pdf", SearchOption.AllDirectories).Length);
			foreach (var m in Alice)
				using (var pdf = PdfDocument.Open(FileOf(run, m, ".pdf")))
				{
					string text = string.Join("\n", pdf.GetPages().Select(p => p.Text));
					Assert.Contains(m.Subject, text);
					// Spaces are removed on both sides because the extracted page text may split
					// or join words differently.
					Assert.Contains(m.Body.Replace(" ", ""), text.Replace(" ", ""));
					Assert.Contains("MineNixDemoVersion", text.Replace(" ", ""));
				}
			// Alice[2] is "Photos from the trip", whose two attachments must be embedded files of
			// its PDF.
			using (var pdf = PdfDocument.Open(FileOf(run, Alice[2], ".pdf")))
			{
				Assert.True(pdf.Advanced.TryGetEmbeddedFiles(out var files));
				Assert.Equal(new[] { "lake.png", "notes.txt" }, files.Select(f => f.Name).OrderBy(n => n));
				Assert.Equal("Trip notes: day 1 lake, day 2 hills.\n", System.Text.Encoding.UTF8.GetString(files.Single(f => f.Name == "notes.txt").Bytes.ToArray()));
			}
			AssertReport(output);
		}

		// DOC is a Word package (word/document.xml) at the .doc path; TXT is the plain text.
		[Theory]
		[InlineData("DOC")]
		[InlineData("TXT")]
		public void DocumentPerMessageHoldsTheBody(string type)
		{
			var (output, run, _) = BackUp(type);
			string ext = "." + type.ToLower();
			// Files inside Attachments folders are left out of the count. With TXT, for example,
			// INBOX/Attachments/notes.txt would otherwise be counted as a ninth message.
			Assert.Equal(8, Directory.GetFiles(run, "*" + ext, SearchOption.AllDirectories).Count(f => Path.GetFileName(Path.GetDirectoryName(f)) != "Attachments"));
			foreach (var m in Alice)
			{
				string file = FileOf(run, m, ext);
				string text = type == "TXT" ? File.ReadAllText(file) : DocText(file);
				Assert.Contains("Subject: " + m.Subject, text);
				Assert.Contains(m.Body, text);
			}
			AssertReport(output);
		}

		// The standard ZIP CRC-32 of a text, as System.IO.Compression writes it.
		static uint Crc(string text)
		{
			// The text is written through a StreamWriter (UTF-8 without BOM) into a zip archive in
			// memory, and the CRC the library stored is read back. leaveOpen keeps the buffer
			// usable after the first archive is disposed.
			var buffer = new MemoryStream();
			using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
			using (var writer = new StreamWriter(zip.CreateEntry("x").Open()))
				writer.Write(text);
			buffer.Position = 0;
			using (var zip = new ZipArchive(buffer))
				return zip.Entries[0].Crc32;
		}

		static string DocText(string path)
		{
			// Elements are matched by local name, so the Word namespace does not matter. The text
			// runs of each paragraph are joined, and paragraphs are separated by newlines.
			using (var zip = ZipFile.OpenRead(path))
			using (var stream = zip.GetEntry("word/document.xml").Open())
				return string.Join("\n", XDocument.Load(stream).Descendants().Where(e => e.Name.LocalName == "p").Select(p => string.Concat(p.Descendants().Where(e => e.Name.LocalName == "t").Select(t => t.Value))));
		}
	}
}
