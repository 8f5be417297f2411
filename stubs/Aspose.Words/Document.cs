// Replacement for Aspose.Words: loads the HTML the
// engine wrote and saves its text (the header block and the body) as plain text, as a PDF through
// PDFsharp 6.2.4, or as a Word document through DocumentFormat.OpenXml. Only what src calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using HtmlAgilityPack;
using PdfSharp.Drawing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
	/// <summary>
	/// Parses the HTML in a stream into lines of text, where block elements and br start new lines
	/// and table cells end with a tab, then saves those lines as plain text, PDF or Word output.
	/// </summary>
	public class LoadOptions
	{
		public Encoding Encoding { get; set; }
	}

	public enum SaveFormat { Doc, Pdf, Text }

	public class Document
	{
		const string Skipped = " head script style noscript template ";
		const string Blocks = " address article aside blockquote body caption center dd div dl dt fieldset figure footer form h1 h2 h3 h4 h5 h6 header hr html li main nav ol p pre section table tbody tfoot thead tr ul ";
		readonly string[] lines;

		// The caller leaves the stream at its end, so it is read from the start.
		public Document(Stream stream, LoadOptions loadOptions)
		{
			stream.Position = 0;
			HtmlDocument html = new HtmlDocument();
			html.LoadHtml(new StreamReader(stream, loadOptions?.Encoding ?? Encoding.UTF8, true).ReadToEnd());
			StringBuilder sb = new StringBuilder();
			Walk(html.DocumentNode, sb, false);
			string text = Regex.Replace(sb.ToString().Replace('\u00a0', ' '), @"[\x00-\x08\x0b-\x1f]", "");
			text = Regex.Replace(Regex.Replace(text, @"[ \t]+\n", "\n"), @"\n{3,}", "\n\n").Trim();
			lines = text.Split('\n');
		}

		static void Walk(HtmlNode node, StringBuilder sb, bool pre)
		{
			if (node.NodeType == HtmlNodeType.Text)
			{
				string text = HtmlEntity.DeEntitize(((HtmlTextNode)node).Text);
				if (!pre)
				{
					text = Regex.Replace(text, @"\s+", " ");
					if (sb.Length == 0 || sb[sb.Length - 1] == '\n' || sb[sb.Length - 1] == ' ' || sb[sb.Length - 1] == '\t')
						text = text.TrimStart();
				}
				sb.Append(text.Replace("\r\n", "\n"));
				return;
			}
			if (node.NodeType == HtmlNodeType.Comment || Skipped.Contains(" " + node.Name + " "))
				return;
			if (node.Name == "br")
			{
				sb.Append('\n');
				return;
			}
			bool block = Blocks.Contains(" " + node.Name + " ");
			if (block && sb.Length > 0 && sb[sb.Length - 1] != '\n')
				sb.Append('\n');
			// <pre> and white-space: pre / pre-wrap / pre-line (a plain-text body) keep their line breaks.
			pre = pre || node.Name == "pre" || Regex.IsMatch(node.GetAttributeValue("style", ""), @"white-space\s*:\s*pre");
			foreach (HtmlNode child in node.ChildNodes)
				Walk(child, sb, pre);
			if (node.Name == "td" || node.Name == "th")
				sb.Append('\t');
			else if (block && sb.Length > 0 && sb[sb.Length - 1] != '\n')
				sb.Append('\n');
		}

		/// <summary>
		/// SaveFormat.Doc writes a DOCX (WordprocessingML) package in this stub, one paragraph per
		/// line, whereas Aspose.Words writes the binary Word 97-2003 format. PDF output is only
		/// these lines in one font, with no images, table layout or styling, unlike Aspose.Words,
		/// which lays out the whole document.
		/// </summary>
		public void Save(string fileName, SaveFormat saveFormat)
		{
			if (saveFormat == SaveFormat.Text)
				File.WriteAllText(fileName, string.Join(Environment.NewLine, lines));
			else if (saveFormat == SaveFormat.Pdf)
				SavePdf(fileName);
			else
				SaveDocx(fileName);
		}

		// A WordprocessingML package, one paragraph per line: Word and LibreOffice tell the format by
		// the content, whatever the file's extension.
		void SaveDocx(string fileName)
		{
			using (WordprocessingDocument doc = WordprocessingDocument.Create(fileName, WordprocessingDocumentType.Document))
			{
				W.Body body = new W.Body();
				foreach (string line in lines)
				{
					W.Run run = new W.Run();
					string[] cells = line.Split('\t');
					for (int i = 0; i < cells.Length; i++)
					{
						if (i > 0)
							run.Append(new W.TabChar());
						run.Append(new W.Text(cells[i]) { Space = SpaceProcessingModeValues.Preserve });
					}
					body.Append(new W.Paragraph(run));
				}
				doc.AddMainDocumentPart().Document = new W.Document(body);
			}
		}

		// A4 pages, 2 cm margins, the text wrapped at word boundaries (inside a word when it is too long).
		void SavePdf(string fileName)
		{
			PdfFonts.DejaVuFontResolver.Install();
			const double margin = 56.7;
			XFont font = new XFont("DejaVu Sans", 10);
			double lineHeight = font.GetHeight();
			using (PdfSharp.Pdf.PdfDocument doc = new PdfSharp.Pdf.PdfDocument())
			{
				XGraphics gfx = NewPage(doc);
				double y = margin, width = gfx.PageSize.Width - 2 * margin;
				foreach (string line in lines)
				{
					foreach (string part in Wrap(line.Replace("\t", "    "), gfx, font, width))
					{
						if (y + lineHeight > gfx.PageSize.Height - margin)
						{
							gfx.Dispose();
							gfx = NewPage(doc);
							y = margin;
						}
						gfx.DrawString(part, font, XBrushes.Black, margin, y, XStringFormats.TopLeft);
						y += lineHeight;
					}
				}
				gfx.Dispose();
				doc.Save(fileName);
			}
		}

		static XGraphics NewPage(PdfSharp.Pdf.PdfDocument doc)
		{
			PdfSharp.Pdf.PdfPage page = doc.AddPage();
			page.Size = PdfSharp.PageSize.A4;
			return XGraphics.FromPdfPage(page);
		}

		static List<string> Wrap(string line, XGraphics gfx, XFont font, double width)
		{
			List<string> parts = new List<string>();
			string current = "";
			foreach (string word in line.Split(' '))
			{
				string tried = current.Length == 0 ? word : current + " " + word;
				if (gfx.MeasureString(tried, font).Width <= width)
				{
					current = tried;
					continue;
				}
				if (current.Length > 0)
					parts.Add(current);
				current = word;
				while (current.Length > 2 && gfx.MeasureString(current, font).Width > width)
				{
					int n = 1;
					while (n < current.Length - 2 && gfx.MeasureString(current.Substring(0, n + 1), font).Width <= width)
						n++;
					if (char.IsHighSurrogate(current[n - 1]))
						n++;
					parts.Add(current.Substring(0, n));
					current = current.Substring(n);
				}
			}
			parts.Add(current);
			return parts;
		}
	}
}

namespace Aspose.Words.Saving { internal static class Placeholder { } }
namespace Aspose.Words.Drawing { internal static class Placeholder { } }
