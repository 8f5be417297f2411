// Replacement for iText 7.1 (kernel part), written over
// PDFsharp 6.2.4: opens a PDF, embeds files in its /Names /EmbeddedFiles tree, keeps the pages for the
// watermark drawing, and writes the result to the writer's path on Close. Only what src calls.
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using Sharp = PdfSharp.Pdf;

namespace iText.Kernel.Pdf
{
	public class PdfReader
	{
		internal readonly string Path;
		public PdfReader(string filename) { Path = filename; }
	}

	public class PdfVersion
	{
		public static readonly PdfVersion PDF_2_0 = new PdfVersion(20);
		internal readonly int Number;
		PdfVersion(int number) { Number = number; }
	}

	public class WriterProperties
	{
		internal PdfVersion Version;
		public WriterProperties SetPdfVersion(PdfVersion version) { Version = version; return this; }
	}

	public class PdfWriter
	{
		internal readonly string Path;
		internal readonly WriterProperties Properties;
		public PdfWriter(string filename) : this(filename, new WriterProperties()) { }
		public PdfWriter(string filename, WriterProperties properties) { Path = filename; Properties = properties; }
	}

	// Stamping mode: the source is read whole into memory, so no file stays open until Close writes.
	public class PdfDocument
	{
		internal readonly Sharp.PdfDocument Doc;
		readonly PdfWriter writer;

		public PdfDocument(PdfReader reader, PdfWriter writer)
		{
			this.writer = writer;
			Doc = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(File.ReadAllBytes(reader.Path)), PdfDocumentOpenMode.Modify);
		}

		public int GetNumberOfPages() { return Doc.PageCount; }
		public PdfPage GetPage(int pageNum) { return new PdfPage(Doc.Pages[pageNum - 1]); }
		public PdfPage GetFirstPage() { return GetPage(1); }

		public iText.Kernel.Geom.PageSize GetDefaultPageSize()
		{
			Sharp.PdfPage first = Doc.Pages[0];
			return new iText.Kernel.Geom.PageSize((float)first.Width.Point, (float)first.Height.Point);
		}

		public void AddFileAttachment(string key, iText.Kernel.Pdf.Filespec.PdfFileSpec fs)
		{
			Doc.AddEmbeddedFile(key, new MemoryStream(fs.Bytes));
		}

		public void Close()
		{
			if (writer.Properties.Version != null)
				Doc.Version = writer.Properties.Version.Number;
			Doc.Save(writer.Path);
			Doc.Close();
		}
	}

	public class PdfPage
	{
		internal readonly Sharp.PdfPage Page;
		internal PdfPage(Sharp.PdfPage page) { Page = page; }
		// The caller draws nothing through this stream.
		public PdfStream NewContentStreamBefore() { return new PdfStream(); }
	}

	public class PdfStream { internal PdfStream() { } }
	public class PdfResources { }
	public class PdfName { PdfName() { } }
	public class PdfDictionary { PdfDictionary() { } }
}

namespace iText.Kernel.Pdf.Filespec
{
	public class PdfFileSpec
	{
		internal byte[] Bytes;
		internal string Name;

		/// <summary>
		/// Only the bytes and the display name are kept in this stub, and the description, MIME
		/// type, parameters and relationship are ignored, whereas iText writes them into the
		/// embedded file specification.
		/// </summary>
		public static PdfFileSpec CreateEmbeddedFileSpec(iText.Kernel.Pdf.PdfDocument doc, byte[] fileStore, string description,
			string fileDisplay, iText.Kernel.Pdf.PdfName mimeType, iText.Kernel.Pdf.PdfDictionary fileParameter, iText.Kernel.Pdf.PdfName afRelationshipValue)
		{
			return new PdfFileSpec { Bytes = fileStore, Name = fileDisplay };
		}
	}
}

namespace iText.Kernel.Pdf.Canvas
{
	// Keeps the graphics state the layout Canvas draws with: fill colour and fill opacity.
	public class PdfCanvas
	{
		internal readonly iText.Kernel.Pdf.PdfPage Page;
		internal iText.Kernel.Colors.Color Fill = iText.Kernel.Colors.ColorConstants.BLACK;
		internal float Opacity = 1f;
		readonly Stack<(iText.Kernel.Colors.Color, float)> saved = new Stack<(iText.Kernel.Colors.Color, float)>();

		/// <summary>
		/// This constructor ignores its stream, resources and document, so Page stays null in this
		/// stub, unlike iText, which draws into the given content stream.
		/// </summary>
		public PdfCanvas(iText.Kernel.Pdf.PdfStream contentStream, iText.Kernel.Pdf.PdfResources resources, iText.Kernel.Pdf.PdfDocument document) { }
		public PdfCanvas(iText.Kernel.Pdf.PdfPage page) { Page = page; }

		public PdfCanvas SetFillColor(iText.Kernel.Colors.Color color) { Fill = color; return this; }
		public PdfCanvas SetExtGState(iText.Kernel.Pdf.Extgstate.PdfExtGState extGState) { Opacity = extGState.FillOpacity; return this; }
		public PdfCanvas SaveState() { saved.Push((Fill, Opacity)); return this; }
		public PdfCanvas RestoreState() { (Fill, Opacity) = saved.Pop(); return this; }

		internal XBrush Brush()
		{
			return new XSolidBrush(XColor.FromArgb((int)(Opacity * 255), Fill.R, Fill.G, Fill.B));
		}
	}
}

namespace iText.Kernel.Pdf.Canvas.Parser { internal static class Placeholder { } }
namespace iText.Kernel.Pdf.Canvas.Parser.Listener { internal static class Placeholder { } }

namespace iText.Kernel.Pdf.Extgstate
{
	public class PdfExtGState
	{
		internal float FillOpacity = 1f;
		public PdfExtGState SetFillOpacity(float fillingAlphaConstant) { FillOpacity = fillingAlphaConstant; return this; }
	}
}

namespace iText.Kernel.Colors
{
	public class Color
	{
		internal readonly int R, G, B;
		internal Color(int r, int g, int b) { R = r; G = g; B = b; }
	}

	public static class ColorConstants
	{
		public static readonly Color RED = new Color(255, 0, 0);
		/// <summary>
		/// BLACK is internal in this stub, while iText's ColorConstants.BLACK is public.
		/// </summary>
		internal static readonly Color BLACK = new Color(0, 0, 0);
	}
}

namespace iText.Kernel.Geom
{
	public class Rectangle
	{
		internal readonly float Width, Height;
		internal Rectangle(float width, float height) { Width = width; Height = height; }
	}

	public class PageSize : Rectangle
	{
		internal PageSize(float width, float height) : base(width, height) { }
	}
}

namespace iText.IO.Font
{
	public class FontProgram
	{
		internal readonly string Name;
		internal FontProgram(string name) { Name = name; }
	}

	public static class FontProgramFactory
	{
		public static FontProgram CreateFont(string fontProgram) { return new FontProgram(fontProgram); }
	}
}

namespace iText.Kernel.Font
{
	public class PdfFont
	{
		internal readonly string Family;
		internal PdfFont(string family) { Family = family; }
	}

	public static class PdfFontFactory
	{
		public static PdfFont CreateFont(iText.IO.Font.FontProgram fontProgram) { return new PdfFont(fontProgram.Name); }
	}
}
