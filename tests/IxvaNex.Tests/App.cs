using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace IxvaNex.Tests
{
	// Runs the program as a user does: its own start, the window driven by a script on standard
	// input, in a home folder of its own (config, logs, tokens). The test IMAP server must be running
	// (scripts/test-imap-server.sh start).
	public class App
	{
		public static readonly string Dir = AppContext.BaseDirectory;
		public static readonly string Repo = FindRepo(Dir);
		public readonly string Home = Directory.CreateTempSubdirectory("ixvanex-home-").FullName;
		public readonly Dictionary<string, string> Env = new Dictionary<string, string>();
		public string Errors;

		public App()
		{
			Directory.CreateDirectory(Path.Combine(Home, "Desktop"));
		}

		public string Desktop => Path.Combine(Home, "Desktop");

		public string Run(params string[] lines) => Run(lines, null, null, new string[0]);

		// Runs the first lines, waits until the output shows `until`, does `then` (as something outside the program
		// would), then runs the rest.
		public string Run(string[] lines, string until, Action then, string[] rest)
		{
			var psi = new ProcessStartInfo("dotnet", "IxvaNex.dll")
			{
				WorkingDirectory = Dir,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			psi.Environment["HOME"] = Home;
			psi.Environment["PATH"] = Path.Combine(Repo, "stubs", "opener") + ":" + Environment.GetEnvironmentVariable("PATH");
			foreach (var e in Env)
				psi.Environment[e.Key] = e.Value;
			var output = new StringBuilder();
			using (var seen = new ManualResetEventSlim(until == null))
			using (var p = Process.Start(psi))
			{
				p.OutputDataReceived += (sender, e) =>
				{
					lock (output)
						output.Append(e.Data).Append('\n');
					if (until != null && e.Data != null && e.Data.Contains(until))
						seen.Set();
				};
				p.BeginOutputReadLine();
				var error = p.StandardError.ReadToEndAsync();
				p.StandardInput.Write(string.Join("\n", lines) + "\n");
				p.StandardInput.Flush();
				if (seen.Wait(240000) && then != null)
					then();
				p.StandardInput.Write(string.Join("\n", rest) + "\nquit\n");
				p.StandardInput.Close();
				if (!p.WaitForExit(240000))
					p.Kill(true);
				p.WaitForExit();
				error.Wait(5000);
				Errors = error.Result;
				lock (output)
					return output.ToString();
			}
		}

		// The Source tab filled in for a test user of the IMAP server, then the sign-in and the tree.
		public static string[] SignIn(string user, string password = null) => new[]
		{
			"pick EmailSource IMAP Server",
			"type sourceemailText " + user + "@example.com",
			"type sourcepassText " + (password ?? user + "-pass"),
			"type sourcehostText 127.0.0.1",
			"type sourceportText 10143",
			"click LoginButton",
			"wait 60 LoadingStatus Analysis Complete",
		};

		// Picks the export type and the destination, starts the backup and waits for its end.
		public static string[] Backup(string type, string dest) => new[]
		{
			"pick exportType " + type,
			"panel " + dest,
			"click browseButtonClick:",
			"click StartBackupButton",
			"wait 180 StopExport View Report",
			"show",
		};

		public static string[] Lines(params string[][] parts) => parts.SelectMany(x => x).ToArray();

		public static string NewFolder() => Directory.CreateTempSubdirectory("ixvanex-out-").FullName;

		// The one folder a run writes under the chosen destination.
		public static string RunFolder(string dest) => Directory.GetDirectories(dest).Single();

		static string FindRepo(string dir)
		{
			while (!File.Exists(Path.Combine(dir, "IxvaNex.sln")))
				dir = Path.GetDirectoryName(dir);
			return dir;
		}
	}
}
