using System.IO;
using System.Text.RegularExpressions;

namespace solroNor.PdfInternal
{
	/// <summary>
	/// The converters that a printer's program folder may hold, each at a fixed path in it.
	/// </summary>
	public static class Converter
	{
		public enum ConverterType { None, Ghostscript, PStill, Normalizer }

		public static bool HasGhostscript( string printerName ) {
			string path;
			int major, minor;
			return Ghostscript.GetGhostscriptExecutable( PdfUtil.GetPrinterAppFolder( printerName ), out path, out major, out minor );
		}

		public static bool HasPStill( string printerName ) { return File.Exists( PStill.GetPStillExecutable( printerName ) ); }

		public static bool HasNormalizer( string printerName ) { return File.Exists( PdfUtil.GetPrinterAppFolder( printerName ) + @"\normalizer\normalizer" ); }

		/// <summary>
		/// Ghostscript is preferred, then PStill, then the Normalizer.
		/// </summary>
		public static ConverterType DetectConverter( string printerName ) {
			if( HasGhostscript( printerName ) ) return ConverterType.Ghostscript;
			if( HasPStill( printerName ) ) return ConverterType.PStill;
			if( HasNormalizer( printerName ) ) return ConverterType.Normalizer;
			return ConverterType.None;
		}

		/// <summary>
		/// Finds a program in a program folder and reads its version from what it prints for the
		/// version option given.
		/// </summary>
		internal static bool GetExecutable( string executablePath, string versionOption, out int majorVersion, out int minorVersion ) {
			majorVersion = 0;
			minorVersion = 0;
			if( !File.Exists( executablePath ) ) return false;

			Match version = Regex.Match( Utility.Run( executablePath, versionOption, 30000 ), @"(\d+)\.(\d+)" );
			if( !version.Success ) return false;
			majorVersion = int.Parse( version.Groups[1].Value );
			minorVersion = int.Parse( version.Groups[2].Value );
			return true;
		}
	}

	public static class Ghostscript
	{
		private const string Executable = @"\ghostscript\gs";

		public static bool GetGhostscriptExecutable( string printerApplicationFolder, out string executablePath, out int majorVersion, out int minorVersion ) {
			executablePath = printerApplicationFolder + Executable;
			return Converter.GetExecutable( executablePath, "--version", out majorVersion, out minorVersion );
		}

		/// <summary>
		/// The printer's Ghostscript; an exception when the printer has none.
		/// </summary>
		internal static string GetExecutable( string printerName ) {
			string path = PdfUtil.GetPrinterAppFolder( printerName ) + Executable;
			if( !File.Exists( path ) ) throw new FileNotFoundException( "Ghostscript is not installed for the printer '" + printerName + "'.", path );
			return path;
		}
	}

	public static class PdfToPs
	{
		public static bool GetPdfToPsExecutable( string printerApplicationFolder, out string executablePath, out int majorVersion, out int minorVersion ) {
			executablePath = printerApplicationFolder + @"\xpdf\pdftops";
			return Converter.GetExecutable( executablePath, "-v", out majorVersion, out minorVersion );
		}
	}

	public static class PdfPowerTool
	{
		public static bool HasPdfPowerTool( string printerName ) { return File.Exists( PdfUtil.GetPrinterAppFolder( printerName ) + @"\pdfpowertool\pdfpowertool" ); }
	}
}
