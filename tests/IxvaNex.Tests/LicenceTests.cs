using System.IO;
using System.Linq;
using Xunit;

namespace IxvaNex.Tests
{
	// The edition shown at start, the refused activation, and resuming an interrupted backup.
	public class LicenceTests
	{
		const string Demo = "WINDOW: " + Constants.demoProductName;

		// Writes ~/IxvaNex/Config.plist as ActivationDialogue does: each line through Security.Encrypt, or as given.
		static void Config(App app, params string[] lines)
		{
			Directory.CreateDirectory(Path.Combine(app.Home, "IxvaNex"));
			File.WriteAllLines(Path.Combine(app.Home, "IxvaNex", "Config.plist"), lines);
		}

		static string Enc(string line) => Security.Encrypt(line, Constants.encdeckey);

		[Fact]
		public void ActivationRefusesMissingFieldsAndAWrongKey()
		{
			var app = new App();
			string output = app.Run("show", "click ActLic", "click applyBtn:", "type emailAddress someone@example.com", "click applyBtn:",
				"type licenseKey 0123456789ABCDEF0123456789ABCDEF", "click applyBtn:", "show");

			Assert.Contains(Demo, output);
			Assert.Contains("ActLic (NSButton) = Activate\n", output);
			Assert.Equal(new[] { "Email Address is missing.", "License Key is missing.", "Activation Failed" }, output.Split('\n').Where(l => l.StartsWith("ALERT: ")).Select(l => l.Substring(7, l.IndexOf(" |") - 7)));
			Assert.False(Directory.Exists(Path.Combine(app.Home, "IxvaNex")));
		}

		// The config is read line by line through Security at start: "ProType:1" found before a corrupt line is the demo
		// without complaint; a corrupt line read first is reported, and the program stays the demo.
		[Fact]
		public void StartReadsTheEncryptedConfig()
		{
			var app = new App();
			Config(app, Enc("IxvaNex config File"), Enc("ProType:1"), "corrupt");
			string output = app.Run("show");
			Assert.DoesNotContain("ALERT", output);
			Assert.Contains(Demo, output);

			var corrupt = new App();
			Config(corrupt, Enc("IxvaNex config File"), "corrupt", Enc("ProType:1"));
			output = corrupt.Run("show");
			Assert.Contains("ALERT: Error in reading product config file.", output);
			Assert.Contains(Demo, output);
			Assert.Contains("ActLic (NSButton) = Activate\n", output);
		}

		// A backup that stopped at INBOX's third message and Work/2024's second, started again and resumed: those folders
		// save only from there on, the others in full; the completed folders leave no entry behind, another account's stays.
		[Fact]
		public void ResumesAnInterruptedFolderFromItsLastMessage()
		{
			var app = new App();
			string info = Path.Combine(app.Desktop, "MineNix", "EmailBackup", "Info.plist");
			Directory.CreateDirectory(Path.GetDirectoryName(info));
			string carol = Enc("IMAP Server,carol@example.com,INBOX,5");
			File.WriteAllLines(info, new[] { "EmailBackup config Info", Enc("IMAP Server,alice@example.com,INBOX,3"), carol, Enc("IMAP Server,alice@example.com,Work/2024,2") });
			string dest = App.NewFolder();
			string output = app.Run(App.Lines(App.SignIn("alice"), new[] { "answer 1000" }, App.Backup("EML", dest)));

			Assert.Contains("ALERT: Information", output);
			string run = App.RunFolder(dest);
			string inbox = Assert.Single(Directory.GetFiles(Path.Combine(run, "INBOX")));
			Assert.Contains("Photos from the trip", inbox);
			Assert.Equal(2, Directory.GetFiles(Path.Combine(run, "Sent")).Length);
			Assert.Contains("Release checklist", Assert.Single(Directory.GetFiles(Path.Combine(run, "Work", "2024"))));
			Assert.Equal(new[] { "EmailBackup config Info", carol }, File.ReadAllLines(info).Where(l => l.Length > 0));
		}

		// A backup stopped part-way and started again on the same folder resumes after the last message it saved.
		[Fact]
		public void StoppedBackupResumesAfterTheLastSavedMessage()
		{
			var app = new App();
			string first = App.NewFolder(), second = App.NewFolder();
			var stop = App.Lines(App.SignIn("carol"), App.Backup("PDF", first)).ToList();
			stop.Insert(stop.IndexOf("click StartBackupButton") + 1, "wait 60 EmailProgress 10");
			stop.Insert(stop.IndexOf("click StartBackupButton") + 2, "click StopExport");
			Assert.Contains("ALERT: Conversion Aborted", app.Run(stop.ToArray()));
			Assert.Contains("ALERT: Information", app.Run(App.Lines(App.SignIn("carol"), App.Backup("PDF", second))));
			var saved = Directory.GetFiles(Path.Combine(App.RunFolder(first), "INBOX")).Select(f => Path.GetFileName(f).Substring(14, 2)).OrderBy(n => n).ToList();
			var resumed = Directory.GetFiles(Path.Combine(App.RunFolder(second), "INBOX")).Select(f => Path.GetFileName(f).Substring(14, 2)).OrderBy(n => n).ToList();
			Assert.InRange(saved.Count, 1, 24);
			Assert.Equal((int.Parse(saved.Last()) + 1).ToString("00"), resumed.First());
		}
	}
}
