using System;
using System.Globalization;
using System.IO;

namespace solroNor.PdfInternal
{
	/// <summary>
	/// The PStill converter in the printer's program folder, and the S-Lang scripts it runs on each
	/// page. Every command line starts with the value that ComPdfInternal.Initialize was given.
	/// </summary>
	public static class PStill
	{
		public enum ImageFormat { JPEG, TIFF }

		public static string GetPStillExecutable( string printerName ) { return PdfUtil.GetPrinterAppFolder( printerName ) + @"\pstill\pstill"; }

		/// <summary>
		/// Extracts the text of a PostScript file. The temporary folder is the converter's work
		/// folder.
		/// </summary>
		public static void PostscriptToText( string initialize, string printerName, string tempFolder, string input, string output ) {
			Run( initialize, printerName, "-w " + Utility.Quote( tempFolder ) + " -t -o " + Utility.Quote( output ) + " " + Utility.Quote( input ) );
		}

		/// <summary>
		/// Renders the pages of a PDF file as JPEG or TIFF images at the given resolution.
		/// </summary>
		public static void PdfToImages( string initialize, string printerName, string inputFileName, string outputFileName, ImageFormat format, int dpi, bool antialias ) {
			string options = ( format == ImageFormat.JPEG ? "-j" : "-f" ) + " -r " + dpi.ToString( CultureInfo.InvariantCulture ) + ( antialias ? " -a" : "" );
			Run( initialize, printerName, options + " -o " + Utility.Quote( outputFileName ) + " " + Utility.Quote( inputFileName ) );
		}

		/// <summary>
		/// Converts a PostScript file to PDF.
		/// </summary>
		internal static void PostscriptToPdf( string initialize, string printerName, string input, string output ) {
			Run( initialize, printerName, "-o " + Utility.Quote( output ) + " " + Utility.Quote( input ) );
		}

		private static void Run( string initialize, string printerName, string arguments ) {
			string executable = GetPStillExecutable( printerName );
			if( !File.Exists( executable ) ) throw new FileNotFoundException( "PStill is not installed for the printer '" + printerName + "'.", executable );
			Utility.Run( executable, "-I " + Utility.Quote( initialize ) + " " + arguments, 0 );
		}

		/// <summary>
		/// The script that places the pages of the superimpose file on the first pageCount pages,
		/// under the page content (before it is drawn) or over it (after it is drawn).
		/// </summary>
		public static string SuperimposeSLang( string superimposeFileName, Superimpose.SuperimposeLayer superimposeLayer, int pageCount, bool isLandscape ) {
			return string.Format( CultureInfo.InvariantCulture,
				"% Superimpose, layer {1}\n" +
				"variable superimposeFile = \"{0}\";\n" +
				"variable superimposePages = {2};\n" +
				"variable superimposeRotation = {3};\n" +
				"define {4}()\n" +
				"{{\n" +
				"  variable page = (PageNumber - 1) mod superimposePages + 1;\n" +
				"  PlacePDFPage(superimposeFile, page, 0, 0, superimposeRotation);\n" +
				"}}\n",
				superimposeFileName.Replace( @"\", @"\\" ), superimposeLayer.ToString().ToLowerInvariant(), pageCount, isLandscape ? 90 : 0,
				superimposeLayer == Superimpose.SuperimposeLayer.Under ? "BeginPage" : "EndPage" );
		}

		/// <summary>
		/// The script that places a watermark stamp on every page at the given position, adjusted
		/// by the given offsets, and turned by the angle: the one given, or the diagonal of the page.
		/// </summary>
		public static string WatermarkSLang( string watermarkFileName, Superimpose.SuperimposeLayer superimposeLayer, double watermarkAngle, Watermark.WatermarkAngleType watermarkAngleType, double stampWidth, double stampHeight, Watermark.WatermarkHorizontalPosition horizontalPosition, Watermark.WatermarkVerticalPosition verticalPosition, double horizontalAdjustment, double verticalAdjustment ) {
			string angle;
			switch( watermarkAngleType ) {
			case Watermark.WatermarkAngleType.LowerLeftToUpperRight:
				angle = "atan2(PageHeight, PageWidth) * 180.0 / PI";
				break;
			case Watermark.WatermarkAngleType.UpperLeftToLowerRight:
				angle = "-atan2(PageHeight, PageWidth) * 180.0 / PI";
				break;
			default:
				angle = watermarkAngle.ToString( CultureInfo.InvariantCulture );
				break;
			}
			string x = horizontalPosition == Watermark.WatermarkHorizontalPosition.Left ? "0" : horizontalPosition == Watermark.WatermarkHorizontalPosition.Center ? "(PageWidth - stampWidth) / 2" : "PageWidth - stampWidth";
			string y = verticalPosition == Watermark.WatermarkVerticalPosition.Bottom ? "0" : verticalPosition == Watermark.WatermarkVerticalPosition.Center ? "(PageHeight - stampHeight) / 2" : "PageHeight - stampHeight";

			return string.Format( CultureInfo.InvariantCulture,
				"% Watermark, layer {1}, {2} {3}, angle {4}\n" +
				"variable watermarkFile = \"{0}\";\n" +
				"variable stampWidth = {5};\n" +
				"variable stampHeight = {6};\n" +
				"define {7}()\n" +
				"{{\n" +
				"  variable x = {8} + {9};\n" +
				"  variable y = {10} + {11};\n" +
				"  variable angle = {12};\n" +
				"  PlacePDFPage(watermarkFile, 1, x, y, angle);\n" +
				"}}\n",
				watermarkFileName.Replace( @"\", @"\\" ), superimposeLayer.ToString().ToLowerInvariant(), horizontalPosition.ToString().ToLowerInvariant(), verticalPosition.ToString().ToLowerInvariant(), watermarkAngleType,
				stampWidth, stampHeight, superimposeLayer == Superimpose.SuperimposeLayer.Under ? "BeginPage" : "EndPage",
				x, horizontalAdjustment, y, verticalAdjustment, angle );
		}
	}
}
