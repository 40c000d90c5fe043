using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using PdfSharp.Pdf.IO;

namespace solroNor.PdfInternal
{
	/// <summary>
	/// A watermark stamp: a one-page PDF that holds a text and is just as large as the text.
	/// </summary>
	public class Watermark
	{
		public enum WatermarkHorizontalPosition { Left, Center, Right }

		public enum WatermarkVerticalPosition { Top, Center, Bottom }

		public enum WatermarkAngleType { LowerLeftToUpperRight, UpperLeftToLowerRight, Normal }

		/// <summary>
		/// Writes the text in the font, size and HTML colour given, outlined when the outline width
		/// is above 0, as PostScript in the temporary path, and has PStill make the stamp PDF of it.
		/// Returns the stamp's width and height in points.
		/// </summary>
		public void CreateWatermark( string initialize, string watermarkText, string fontName, float fontSize, string fontHtmlColor, float outlineWidth, string outputFileName, string printerName, string tempPath, out double width, out double height ) {
			Color color = ColorTranslator.FromHtml( fontHtmlColor );
			string text = watermarkText.Replace( @"\", @"\\" ).Replace( "(", @"\(" ).Replace( ")", @"\)" );
			string paint = outlineWidth > 0 ? string.Format( CultureInfo.InvariantCulture, "{0} setlinewidth ({1}) true charpath stroke", outlineWidth, text ) : "(" + text + ") show";
			string margin = ( outlineWidth / 2 ).ToString( CultureInfo.InvariantCulture );

			string postscript = string.Format( CultureInfo.InvariantCulture,
				"%!PS\n" +
				"/{0} findfont {1} scalefont setfont\n" +
				"newpath 0 0 moveto ({2}) false charpath flattenpath pathbbox\n" +
				"/ury exch {5} add def /urx exch {5} add def /lly exch {5} sub def /llx exch {5} sub def\n" +
				"<< /PageSize [urx llx sub ury lly sub] >> setpagedevice\n" +
				"llx neg lly neg translate {3} {4} setrgbcolor newpath 0 0 moveto {6} showpage\n",
				fontName.Replace( " ", "" ), fontSize.ToString( CultureInfo.InvariantCulture ), text,
				string.Format( CultureInfo.InvariantCulture, "{0} {1}", color.R / 255.0, color.G / 255.0 ), ( color.B / 255.0 ).ToString( CultureInfo.InvariantCulture ),
				margin, paint );

			Directory.CreateDirectory( tempPath );
			string postscriptFile = Path.Combine( tempPath, Guid.NewGuid().ToString( "N" ) + ".ps" );
			File.WriteAllText( postscriptFile, postscript );
			try {
				PStill.PostscriptToPdf( initialize, printerName, postscriptFile, outputFileName );
			}
			finally {
				File.Delete( postscriptFile );
			}

			using( var stamp = PdfReader.Open( outputFileName, PdfDocumentOpenMode.Import ) ) {
				width = stamp.Pages[0].Width.Point;
				height = stamp.Pages[0].Height.Point;
			}
		}
	}
}
