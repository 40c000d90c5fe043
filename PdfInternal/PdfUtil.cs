using System;
using System.Diagnostics;
using System.IO;

namespace solroNor.PdfInternal
{
	/// <summary>
	/// Printer helpers of the PDF Writer printers.
	/// </summary>
	public static class PdfUtil
	{
		/// <summary>
		/// The printer that the installer creates.
		/// </summary>
		public static string DefaultPrinterName { get { return "PDF Writer"; } }

		/// <summary>
		/// The program folder of the printer: the folder that holds the product's assemblies.
		/// </summary>
		public static string GetPrinterAppFolder( string printerName ) {
			return Path.GetDirectoryName( new Uri( typeof( PdfUtil ).Assembly.CodeBase ).LocalPath );
		}

		/// <summary>
		/// The version of the product's library in the printer's program folder.
		/// </summary>
		public static FileVersionInfo GetPrinterVersionInfo( string printerName ) {
			return FileVersionInfo.GetVersionInfo( GetPrinterAppFolder( printerName ) + @"\solroNor.PdfWriter.dll" );
		}

		public static string GetPrinterVersion( string printerName ) { return GetPrinterVersionInfo( printerName ).FileVersion; }
	}
}
