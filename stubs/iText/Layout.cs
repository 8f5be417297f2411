// Replacement for iText 7.1 (layout part), written over
// PDFsharp 6.2.4: Canvas.ShowTextAligned really draws the paragraph's text on the canvas's page, in its
// colour and opacity, so a text extractor finds it. Only what src calls.
using PdfSharp.Drawing;

namespace iText.Layout
{
	// The caller makes one and drops it; the document itself does the work.
	public class Document
	{
		public Document(iText.Kernel.Pdf.PdfDocument pdfDoc) { }
	}

	public class Canvas
	{
		readonly iText.Kernel.Pdf.Canvas.PdfCanvas pdfCanvas;

		public Canvas(iText.Kernel.Pdf.Canvas.PdfCanvas pdfCanvas, iText.Kernel.Pdf.PdfDocument pdfDocument, iText.Kernel.Geom.Rectangle rootArea)
		{
			this.pdfCanvas = pdfCanvas;
		}

		// (x, y) is in PDF space (origin bottom left); TOP hangs the text down from y, CENTER centres it on x.
		// The text goes on the canvas's own page, as iText's does; pageNumber only names the layout page.
		public void ShowTextAligned(iText.Layout.Element.Paragraph p, float x, float y, int pageNumber,
			iText.Layout.Properties.TextAlignment? textAlign, iText.Layout.Properties.VerticalAlignment? vertAlign, float radAngle)
		{
			PdfFonts.DejaVuFontResolver.Install();
			PdfSharp.Pdf.PdfPage page = pdfCanvas.Page.Page;
			using (XGraphics gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
			{
				XPoint at = new XPoint(x, page.Height.Point - y);
				if (radAngle != 0)
					gfx.RotateAtTransform(-radAngle * 180 / System.Math.PI, at);
				gfx.DrawString(p.Text, new XFont(p.Font?.Family ?? "Helvetica", p.FontSize), pdfCanvas.Brush(), at, XStringFormats.TopCenter);
			}
		}
	}
}

namespace iText.Layout.Element
{
	public class Paragraph
	{
		internal readonly string Text;
		internal iText.Kernel.Font.PdfFont Font;
		internal float FontSize = 12;

		public Paragraph(string text) { Text = text; }
		public Paragraph SetFont(iText.Kernel.Font.PdfFont font) { Font = font; return this; }
		public Paragraph SetFontSize(float fontSize) { FontSize = fontSize; return this; }
	}
}

namespace iText.Layout.Properties
{
	public enum TextAlignment { CENTER }
	public enum VerticalAlignment { TOP }
}
