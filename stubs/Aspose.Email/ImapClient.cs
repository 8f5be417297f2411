// Replaces Aspose.Email's IMAP client (Aspose.Email.Clients.Imap.ImapClient and its folder/message info types) over
// MailKit: the source sign-in fallback and reading, and the destination account the copy writes into. Only the
// members the app calls; each does its work on the server, and failures carry MailKit's exceptions with the
// server's own response text.
using System;
using System.Collections.Generic;
using System.Linq;
using MailKit;
using MailKit.Security;

namespace Aspose.Email.Clients
{
	public enum SecurityOptions
	{
		Auto,
		SSLExplicit
	}
}

namespace Aspose.Email.Clients.Imap
{
	public class ImapClient : IDisposable
	{
		readonly MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient();
		IMailFolder selected;

		// Connects (TLS on an implicit-TLS port, else STARTTLS when offered) and signs in; returning means signed in.
		// The server's certificate is accepted, as the app's other IMAP client does.
		public ImapClient(string host, int port, string username, string password)
		{
			client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
			try
			{
				client.Connect(host, port, SecureSocketOptions.Auto);
				client.Authenticate(username, password);
			}
			catch
			{
				client.Dispose();
				throw;
			}
		}

		// In milliseconds, for the commands that follow.
		public int Timeout
		{
			get { return client.Timeout; }
			set { client.Timeout = value; }
		}

		// The connection is made in the constructor, so this only records the choice (as the callers' comments note).
		public SecurityOptions SecurityOptions { get; set; }

		public string Delimiter
		{
			get { return client.PersonalNamespaces[0].DirectorySeparator.ToString(); }
		}

		// folderInfo is null when the server has no such folder.
		public bool ExistFolder(string folderName, out ImapFolderInfo folderInfo)
		{
			folderInfo = null;
			try
			{
				folderInfo = new ImapFolderInfo(client.GetFolder(folderName).FullName);
			}
			catch (FolderNotFoundException)
			{
			}
			return folderInfo != null;
		}

		// folderName is the full path; its parent must exist.
		public void CreateFolder(string folderName)
		{
			FolderNamespace personal = client.PersonalNamespaces[0];
			int cut = folderName.LastIndexOf(personal.DirectorySeparator);
			IMailFolder parent = cut < 0 ? client.GetFolder(personal) : client.GetFolder(folderName.Substring(0, cut));
			parent.Create(folderName.Substring(cut + 1), true);
		}

		// The folders directly under folderName.
		public List<ImapFolderInfo> ListFolders(string folderName)
		{
			return client.GetFolder(folderName).GetSubfolders(false).Select(f => new ImapFolderInfo(f.FullName)).ToList();
		}

		public void SelectFolder(string folderName)
		{
			selected = null;
			IMailFolder folder = client.GetFolder(folderName);
			folder.Open(FolderAccess.ReadOnly);
			selected = folder;
		}

		// The first page (itemsPerPage messages) of the selected folder, oldest first when AscendingSorting.
		public ImapPageInfo ListMessagesByPage(int itemsPerPage, PageSettings pageSettings)
		{
			return ListMessagesByPage(new PageInfo { ItemsPerPage = itemsPerPage }, pageSettings);
		}

		// The page that pageInfo names (a page's NextPage), counted from the oldest message when AscendingSorting,
		// else from the newest.
		public ImapPageInfo ListMessagesByPage(PageInfo pageInfo, PageSettings pageSettings)
		{
			if (selected == null)
				throw new InvalidOperationException("No folder is selected.");
			ImapMessageInfoCollection items = new ImapMessageInfoCollection();
			int skip = pageInfo.PageOffset * pageInfo.ItemsPerPage;
			int count = Math.Max(0, Math.Min(pageInfo.ItemsPerPage, selected.Count - skip));
			if (count > 0)
			{
				int first = pageSettings.AscendingSorting ? skip : selected.Count - skip - count;
				IEnumerable<IMessageSummary> page = selected.Fetch(first, first + count - 1, MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope).OrderBy(s => s.Index);
				items.AddRange((pageSettings.AscendingSorting ? page : page.Reverse()).Select(s => new ImapMessageInfo(s)));
			}
			return new ImapPageInfo(items) { ItemsPerPage = pageInfo.ItemsPerPage, PageOffset = pageInfo.PageOffset, LastPage = skip + count >= selected.Count };
		}

		public MailMessage FetchMessage(string uniqueId)
		{
			if (selected == null)
				throw new InvalidOperationException("No folder is selected.");
			return new MailMessage(selected.GetMessage(new UniqueId(uint.Parse(uniqueId))));
		}

		public void AppendMessage(string folderName, MailMessage message)
		{
			MimeKit.MimeMessage mime = message.ToMime();
			IMailFolder folder = client.GetFolder(folderName);
			if (mime.Headers.Contains(MimeKit.HeaderId.Date))
				folder.Append(mime, MessageFlags.None, mime.Date);
			else
				folder.Append(mime, MessageFlags.None);
		}

		public void Dispose()
		{
			try
			{
				if (client.IsConnected)
					client.Disconnect(true);
			}
			catch (Exception)
			{
			}
			client.Dispose();
		}
	}

	public class ImapFolderInfo
	{
		internal ImapFolderInfo(string name)
		{
			Name = name;
		}

		// The full path on the server.
		public string Name { get; }
	}

	public class PageSettings
	{
		public bool AscendingSorting { get; set; }
	}

	public class PageInfo
	{
		public int ItemsPerPage { get; set; }
		public int PageOffset { get; set; }
	}

	public class ImapPageInfo : PageInfo
	{
		internal ImapPageInfo(ImapMessageInfoCollection items)
		{
			Items = items;
		}

		public ImapMessageInfoCollection Items { get; }
		public bool LastPage { get; set; }

		// null after the last page.
		public PageInfo NextPage
		{
			get { return LastPage ? null : new PageInfo { ItemsPerPage = ItemsPerPage, PageOffset = PageOffset + 1 }; }
		}
	}

	public class ImapMessageInfoCollection : List<ImapMessageInfo>
	{
	}

	public class ImapMessageInfo
	{
		internal ImapMessageInfo(IMessageSummary summary)
		{
			From = new MailAddressCollection(summary.Envelope.From);
			To = new MailAddressCollection(summary.Envelope.To);
			Subject = summary.Envelope.Subject ?? "";
			Date = summary.Envelope.Date?.LocalDateTime ?? DateTime.MinValue;
			UniqueId = summary.UniqueId.Id.ToString();
		}

		public MailAddressCollection From { get; }
		public MailAddressCollection To { get; }
		public string Subject { get; }
		public DateTime Date { get; }
		public string UniqueId { get; }
	}
}
