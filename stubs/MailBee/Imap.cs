// Replaces MailBee.NET's IMAP client and MIME message (MailBee.ImapMail.Imap, FolderCollection, Folder,
// MailBee.Mime.MailMessage), handing the work on to MailKit/MimeKit. Only the members the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using MailKit;
using MailKit.Security;

namespace MailBee.ImapMail
{
	public class Imap
	{
		readonly MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient();
		IMailFolder selected;

		public Imap()
		{
			// MailBee accepts the server's certificate by default.
			client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
		}

		// The callers test the result: false (not an exception) sends them on to the next host.
		public bool Connect(string host, int port)
		{
			try
			{
				if (client.IsConnected)
					client.Disconnect(true);
				client.Connect(host, port, SecureSocketOptions.Auto);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		// A refused login (the server's NO) is false; a broken connection still throws.
		public bool Login(string accountName, string password)
		{
			try
			{
				client.Authenticate(accountName, password);
				return true;
			}
			catch (AuthenticationException)
			{
				return false;
			}
		}

		public bool IsConnected
		{
			get { return client.IsConnected; }
		}

		public void Disconnect()
		{
			selected = null;
			if (client.IsConnected)
				client.Disconnect(true);
		}

		public FolderCollection DownloadFolders()
		{
			FolderCollection folders = new FolderCollection();
			foreach (IMailFolder folder in client.GetFolders(client.PersonalNamespaces[0]))
				folders.Add(new Folder(folder.FullName, folder.DirectorySeparator.ToString()));
			return folders;
		}

		// Throws when the server refuses the folder, so MessageCount never reports another folder's count.
		public bool SelectFolder(string folderName)
		{
			selected = null;
			IMailFolder folder = client.GetFolder(folderName);
			folder.Open(FolderAccess.ReadOnly);
			selected = folder;
			return true;
		}

		public int MessageCount
		{
			get { return selected == null ? 0 : selected.Count; }
		}

		// index is the 1-based sequence number, or the UID when indexIsUid is true.
		public MailBee.Mime.MailMessage DownloadEntireMessage(long index, bool indexIsUid)
		{
			if (selected == null)
				throw new InvalidOperationException("No folder is selected.");
			MimeKit.MimeMessage message = indexIsUid ? selected.GetMessage(new UniqueId((uint)index)) : selected.GetMessage((int)index - 1);
			return new MailBee.Mime.MailMessage(message);
		}
	}

	public class FolderCollection : List<Folder>
	{
	}

	public class Folder
	{
		internal Folder(string name, string delimiter)
		{
			Name = name;
			Delimiter = delimiter;
		}

		// The full path on the server, parts joined by Delimiter.
		public string Name { get; }
		public string Delimiter { get; }
	}
}

namespace MailBee.Mime
{
	public class MailMessage
	{
		readonly MimeKit.MimeMessage message;

		internal MailMessage(MimeKit.MimeMessage message)
		{
			this.message = message;
		}

		public string Subject
		{
			get { return message.Subject ?? ""; }
		}

		// Writes the raw MIME message at the stream's position and leaves the stream there.
		public bool SaveMessage(Stream stream)
		{
			message.WriteTo(stream);
			return true;
		}
	}
}

// Namespaces the app imports without using a type from them.
namespace MailBee { internal static class NamespacePlaceholder { } }
namespace MailBee.Security { internal static class NamespacePlaceholder { } }
