// Replaces Aspose.Email's MAPI view of a message (Aspose.Email.Mapi: MapiMessage, MapiAttachment, properties)
// over MimeKit: the fields the CSV, HTML, MHT, OLM and PST paths read. Only the
// members the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using MimeKit;

namespace Aspose.Email.Mapi
{
	public enum BodyContentType
	{
		PlainText,
		Html
	}

	public class MapiConversionOptions
	{
		public static MapiConversionOptions UnicodeFormat { get; } = new MapiConversionOptions();
	}

	public class MapiMessage
	{
		internal readonly MimeMessage Mime;

		MapiMessage(MimeMessage mime)
		{
			Mime = mime;
			List<MimeEntity> attachments = new List<MimeEntity>(), resources = new List<MimeEntity>();
			MailMessage.SortParts(mime.Body, false, attachments, resources);
			Attachments.AddRange(attachments.Concat(resources).Select(e => new MapiAttachment(e)));
			MailboxAddress sender = mime.From.Mailboxes.FirstOrDefault();
			SenderEmailAddress = SenderSmtpAddress = sender?.Address;
			DisplayTo = Display(mime.To);
			DisplayCc = Display(mime.Cc);
		}

		// The message as it stands (bodies or attachments cleared by the caller stay cleared).
		public static MapiMessage FromMailMessage(MailMessage message, MapiConversionOptions options)
		{
			return new MapiMessage(message.ToMime());
		}

		public string Subject { get { return Mime.Subject ?? ""; } }
		// The plain text body, or the text of the HTML body when there is no plain one.
		public string Body { get { return Mime.TextBody ?? HtmlToText(Mime.HtmlBody ?? ""); } }
		public string BodyHtml { get { return Mime.HtmlBody ?? ""; } }
		public BodyContentType BodyType { get { return Mime.HtmlBody != null ? BodyContentType.Html : BodyContentType.PlainText; } }
		public DateTime DeliveryTime { get { return MailMessage.DateOf(Mime); } }
		public DateTime ClientSubmitTime { get { return MailMessage.DateOf(Mime); } }
		public string DisplayTo { get; }
		public string DisplayCc { get; }
		public string SenderEmailAddress { get; }
		public string SenderSmtpAddress { get; }
		// The attachments, then the linked (inline) resources.
		public MapiAttachmentCollection Attachments { get; } = new MapiAttachmentCollection();

		static string Display(InternetAddressList list)
		{
			return string.Join("; ", list.Mailboxes.Select(m => string.IsNullOrEmpty(m.Name) ? m.Address : m.Name));
		}

		static string HtmlToText(string html)
		{
			html = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			html = Regex.Replace(html, @"<br\s*/?>|</(p|div|h\d|li|tr)>", "\n", RegexOptions.IgnoreCase);
			return WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")).Trim();
		}
	}

	public class MapiAttachmentCollection : List<MapiAttachment>
	{
	}

	public class MapiAttachment
	{
		readonly MimeEntity entity;

		internal MapiAttachment(MimeEntity entity)
		{
			this.entity = entity;
			LongFileName = FileName = MailMessage.FileNameOf(entity);
			DisplayName = LongFileName ?? entity.ContentId ?? "attachment";
			string extension = Path.GetExtension(LongFileName ?? "");
			Extension = extension.Length > 1 ? extension.Substring(1) : null;
			if (entity.ContentId != null)
				Properties.Add(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W, new MapiProperty(entity.ContentId));
		}

		public string LongFileName { get; }
		public string FileName { get; }
		public string DisplayName { get; }
		// Without the dot, for example "png"; null when the name has none.
		public string Extension { get; }
		public string MimeTag { get { return entity.ContentType.MimeType; } }
		public MapiPropertyCollection Properties { get; } = new MapiPropertyCollection();
		public void Save(string path) { MailMessage.SaveEntity(entity, path); }
	}

	public class MapiPropertyCollection : Dictionary<long, MapiProperty>
	{
	}

	public class MapiProperty
	{
		readonly string value;

		internal MapiProperty(string value)
		{
			this.value = value;
		}

		public string GetString() { return value; }
	}

	public static class MapiPropertyTag
	{
		// The attachment's Content-ID (MAPI tag 0x3712), as an 8-bit and as a Unicode string property.
		public const long PR_ATTACH_CONTENT_ID = 0x3712001E;
		public const long PR_ATTACH_CONTENT_ID_W = 0x3712001F;
	}
}
