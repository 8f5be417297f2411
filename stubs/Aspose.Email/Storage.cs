// Replaces Aspose.Email's mbox writer (Aspose.Email.Storage.Mbox) over MimeKit, and stands in for its PST store
// (Aspose.Email.Storage.Pst). Only the members the app calls.
//
// PST: no served package writes PST files, so PersonalStorage is a plain stand-in, not a PST writer. Its file, at
// the path given, is a ZIP archive: one entry "A/B/" per folder (each name escaped with Uri.EscapeDataString,
// parts joined by "/"), and one entry "A/B/000001.eml" per message added to that folder (the MIME message, numbered
// in the order added). As with a real store, the file is complete only once the store is disposed.
// PersonalStorage.FromFile(path) reads such a file back: RootFolder, then SubFolders, DisplayName and Messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;
using MimeKit;

namespace Aspose.Email.Storage.Mbox
{
	// mboxrd: each message starts with a "From <sender> <asctime date>" line; a line starting with ">*From " gets
	// one more ">"; lines end with LF and a blank line follows each message.
	public class MboxrdStorageWriter : IDisposable
	{
		Stream stream;
		readonly bool leaveOpen;

		public MboxrdStorageWriter(Stream stream, bool leaveOpen)
		{
			this.stream = stream;
			this.leaveOpen = leaveOpen;
		}

		public void WriteMessage(MailMessage message)
		{
			MimeMessage mime = message.ToMime();
			FormatOptions unix = FormatOptions.Default.Clone();
			unix.NewLineFormat = NewLineFormat.Unix;
			MemoryStream text = new MemoryStream();
			mime.WriteTo(unix, text);
			byte[] data = text.ToArray();
			string sender = mime.From.Mailboxes.FirstOrDefault()?.Address ?? "MAILER-DAEMON";
			DateTime date = mime.Headers.Contains(HeaderId.Date) ? mime.Date.UtcDateTime : DateTime.UtcNow;
			byte[] separator = Encoding.ASCII.GetBytes("From " + sender.Replace(' ', '_') + " " + date.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture) + "\n");
			stream.Write(separator, 0, separator.Length);
			for (int start = 0; start < data.Length;)
			{
				int end = Array.IndexOf(data, (byte)'\n', start);
				int next = end < 0 ? data.Length : end + 1;
				int p = start;
				while (p < next && data[p] == '>')
					p++;
				if (next - p >= 5 && data[p] == 'F' && data[p + 1] == 'r' && data[p + 2] == 'o' && data[p + 3] == 'm' && data[p + 4] == ' ')
					stream.WriteByte((byte)'>');
				stream.Write(data, start, next - start);
				start = next;
			}
			if (data.Length == 0 || data[data.Length - 1] != '\n')
				stream.WriteByte((byte)'\n');
			stream.WriteByte((byte)'\n');
		}

		public void Dispose()
		{
			if (stream == null)
				return;
			stream.Flush();
			if (!leaveOpen)
				stream.Dispose();
			stream = null;
		}
	}
}

namespace Aspose.Email.Storage.Pst
{
	public enum FileFormatVersion
	{
		Unicode
	}

	public class PersonalStorage : IDisposable
	{
		ZipArchive zip;

		PersonalStorage()
		{
			RootFolder = new FolderInfo { Store = this, DisplayName = "" };
		}

		public FolderInfo RootFolder { get; }

		// Starts a new, empty store file at path (replacing any file there).
		public static PersonalStorage Create(string path, FileFormatVersion version)
		{
			File.Delete(path);
			return new PersonalStorage { zip = ZipFile.Open(path, ZipArchiveMode.Create) };
		}

		// Reads a store file back: its folder tree and each folder's messages.
		public static PersonalStorage FromFile(string path)
		{
			PersonalStorage store = new PersonalStorage();
			using (ZipArchive zip = ZipFile.OpenRead(path))
			{
				foreach (ZipArchiveEntry entry in zip.Entries)
				{
					string[] parts = entry.FullName.Split('/');
					FolderInfo folder = store.RootFolder;
					for (int i = 0; i < parts.Length - 1; i++)
						folder = folder.GetSubFolder(Uri.UnescapeDataString(parts[i])) ?? folder.Add(Uri.UnescapeDataString(parts[i]), false);
					if (parts[parts.Length - 1].Length > 0)
					{
						MemoryStream data = new MemoryStream();
						using (Stream s = entry.Open())
							s.CopyTo(data);
						data.Position = 0;
						folder.Messages.Add(MimeMessage.Load(data));
					}
				}
			}
			return store;
		}

		internal void Write(string entryName, MimeMessage message)
		{
			ZipArchiveEntry entry = zip.CreateEntry(entryName);
			if (message != null)
				using (Stream s = entry.Open())
					message.WriteTo(s);
		}

		// Writes the end of the store file and closes it.
		public void Dispose()
		{
			zip?.Dispose();
			zip = null;
		}
	}

	public class FolderInfo
	{
		internal PersonalStorage Store;
		string entryPath = "";
		int added;

		public string DisplayName { get; internal set; }
		public List<FolderInfo> SubFolders { get; } = new List<FolderInfo>();
		// Filled by PersonalStorage.FromFile; messages added through AddMessage go to the file only.
		public List<MimeMessage> Messages { get; } = new List<MimeMessage>();

		// null when there is no subfolder of that name.
		public FolderInfo GetSubFolder(string name)
		{
			return SubFolders.Find(f => f.DisplayName == name);
		}

		public FolderInfo AddSubFolder(string name)
		{
			return Add(name, true);
		}

		public void AddMessage(MapiMessage message)
		{
			added++;
			Store.Write(entryPath + added.ToString("D6") + ".eml", message.Mime);
		}

		internal FolderInfo Add(string name, bool write)
		{
			FolderInfo folder = new FolderInfo { Store = Store, DisplayName = name, entryPath = entryPath + Uri.EscapeDataString(name) + "/" };
			if (write)
				Store.Write(folder.entryPath, null);
			SubFolders.Add(folder);
			return folder;
		}
	}
}
