// Replacement helper for iText 7 and Aspose.Words:
// PDFsharp 6 finds no fonts on Linux by itself, so every family (Helvetica included) is drawn with
// DejaVu Sans from Debian's fonts-dejavu-core. Compiled into both stub assemblies.
using System.IO;
using PdfSharp.Fonts;

namespace PdfFonts
{
	internal class DejaVuFontResolver : IFontResolver
	{
		const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

		// The first stub to draw text installs the resolver; the other finds it in place.
		internal static void Install()
		{
			lock (typeof(GlobalFontSettings))
				if (GlobalFontSettings.FontResolver == null)
					GlobalFontSettings.FontResolver = new DejaVuFontResolver();
		}

		public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
		{
			return new FontResolverInfo("DejaVuSans", bold, italic);
		}

		public byte[] GetFont(string faceName)
		{
			if (!File.Exists(FontFile))
				throw new FileNotFoundException("Font missing: install Debian's fonts-dejavu-core", FontFile);
			return File.ReadAllBytes(FontFile);
		}
	}
}
