using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using solroNor.Configuration;
using solroNor.PdfWriter;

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

		public enum PrinterSelection { UseDefault, Ask, Specific }

		public enum EncryptionType { None, Standard40bit, Standard128bit, AES128bit, AES256bit }

		public enum DistillerType { None, Ghostscript, PStill, Normalizer }

		/// <summary>
		/// The PDF Writer printers: those that have a data folder.
		/// </summary>
		public static string[] GetCompatiblePrinters() {
			string folder = Folders.GetCommonApplicationDataFolder( DefaultPrinterName ) + @"\PDF Writer";
			List<string> printers = new List<string>();
			if( Directory.Exists( folder ) ) {
				foreach( string printerFolder in Directory.GetDirectories( folder ) ) printers.Add( Uri.UnescapeDataString( Path.GetFileName( printerFolder ) ) );
			}
			return printers.ToArray();
		}

		public static string GetWindowsDefaultPrinterName() { return new PrinterSettings().PrinterName; }

		public static bool HasDistiller( string printerName, DistillerType distillerType ) {
			switch( distillerType ) {
			case DistillerType.Ghostscript:
				return Converter.HasGhostscript( printerName );
			case DistillerType.PStill:
				return Converter.HasPStill( printerName );
			case DistillerType.Normalizer:
				return Converter.HasNormalizer( printerName );
			default:
				return false;
			}
		}

		/// <summary>
		/// Whether the printer may run programs: only AllowExecute=no in its global settings file
		/// forbids it.
		/// </summary>
		public static bool AllowExecute( string printerName ) {
			PdfSettings settings = new PdfSettings();
			settings.PrinterName = printerName;
			settings.LoadSettings( PdfSettingsFileType.Global );
			return !string.Equals( settings.GetValue( "AllowExecute" ), "no", StringComparison.OrdinalIgnoreCase );
		}

		/// <summary>
		/// True as soon as the file exists and can be opened exclusively; false when the time is up.
		/// </summary>
		public static bool WaitForFile( string path, int timeoutMilliseconds ) {
			Stopwatch watch = Stopwatch.StartNew();
			while( true ) {
				try {
					if( File.Exists( path ) ) {
						using( File.Open( path, FileMode.Open, FileAccess.ReadWrite, FileShare.None ) ) return true;
					}
				}
				catch( IOException ) {
					// Still being written.
				}
				if( watch.ElapsedMilliseconds >= timeoutMilliseconds ) return false;
				Thread.Sleep( 100 );
			}
		}

		/// <summary>
		/// Sends a file to a printer queue; false when there is no such printer.
		/// </summary>
		public static bool PrintFile( string fileName, string printerName ) {
			if( !IsInstalled( printerName ) ) return false;
			Utility.Run( "lp", "-d " + Utility.Quote( printerName ) + " -- " + Utility.Quote( fileName ), 60000 );
			return true;
		}

		private static bool IsInstalled( string printerName ) {
			foreach( string installed in PrinterSettings.InstalledPrinters ) {
				if( installed == printerName ) return true;
			}
			return false;
		}

		/// <summary>
		/// Joins the PDF files, with all their pages in order, into one with the printer's Ghostscript.
		/// </summary>
		public static void Merge( string[] inputFileNames, string outputFileName, string printerName, int timeoutMilliseconds ) {
			StringBuilder arguments = new StringBuilder( "-q -dSAFER -dBATCH -dNOPAUSE -sDEVICE=pdfwrite -sOutputFile=" + Utility.Quote( outputFileName ) );
			foreach( string inputFileName in inputFileNames ) {
				if( !File.Exists( inputFileName ) ) throw new FileNotFoundException( "The file '" + inputFileName + "' to merge does not exist.", inputFileName );
				arguments.Append( " " + Utility.Quote( inputFileName ) );
			}
			Utility.Run( Ghostscript.GetExecutable( printerName ), arguments.ToString(), timeoutMilliseconds );
		}

		/// <summary>
		/// Prints the pages firstPage to lastPage (0: the first or the last page) of a PDF file: the
		/// PDF printer's Ghostscript makes PostScript of them, fit to the page size (in points) when
		/// asked, at most at maxResolution dpi and in grey for 8 bits per pixel or less, and the
		/// system's spooler prints it under the document name. With showProgress a window says so meanwhile.
		/// </summary>
		public static void PrintPdf( string pdfFileName, PrinterSelection printerSelection, string printToPrinterName, string pdfPrinterName, bool showProgress, int bitsPerPixel, string documentName, int maxResolution, bool scaleToFit, int firstPage, int lastPage, int timeoutMilliseconds, int pageWidth, int pageHeight ) {
			if( !File.Exists( pdfFileName ) ) throw new FileNotFoundException( "The file '" + pdfFileName + "' to print does not exist.", pdfFileName );

			string printerName;
			switch( printerSelection ) {
			case PrinterSelection.Specific:
				printerName = printToPrinterName;
				break;
			case PrinterSelection.Ask:
				using( PrintDialog dialog = new PrintDialog() ) {
					dialog.UseEXDialog = true;
					dialog.AllowSomePages = true;
					if( IsInstalled( printToPrinterName ) ) dialog.PrinterSettings.PrinterName = printToPrinterName;
					dialog.PrinterSettings.FromPage = Math.Max( firstPage, 1 );
					dialog.PrinterSettings.ToPage = Math.Max( lastPage, dialog.PrinterSettings.FromPage );
					if( dialog.ShowDialog() != DialogResult.OK ) return;
					if( dialog.PrinterSettings.PrintRange == PrintRange.SomePages ) {
						firstPage = dialog.PrinterSettings.FromPage;
						lastPage = dialog.PrinterSettings.ToPage;
					}
					printerName = dialog.PrinterSettings.PrinterName;
				}
				break;
			default:
				printerName = GetWindowsDefaultPrinterName();
				break;
			}
			if( !IsInstalled( printerName ) ) throw new Exception( "The printer '" + printerName + "' is not installed." );

			string postscript = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString( "N" ) + ".ps" );
			StringBuilder arguments = new StringBuilder( "-q -dSAFER -dBATCH -dNOPAUSE -sDEVICE=ps2write -sOutputFile=" + Utility.Quote( postscript ) );
			if( firstPage > 0 ) arguments.Append( " -dFirstPage=" + firstPage );
			if( lastPage > 0 ) arguments.Append( " -dLastPage=" + lastPage );
			if( scaleToFit ) arguments.Append( " -dPDFFitPage" );
			if( pageWidth > 0 && pageHeight > 0 ) arguments.Append( " -dFIXEDMEDIA -dDEVICEWIDTHPOINTS=" + pageWidth + " -dDEVICEHEIGHTPOINTS=" + pageHeight );
			if( maxResolution > 0 ) arguments.Append( " -r" + maxResolution );
			if( bitsPerPixel > 0 && bitsPerPixel <= 8 ) arguments.Append( " -sColorConversionStrategy=Gray -dProcessColorModel=/DeviceGray" );
			arguments.Append( " " + Utility.Quote( pdfFileName ) );

			string title = string.IsNullOrEmpty( documentName ) ? Path.GetFileName( pdfFileName ) : documentName;
			Form progress = null;
			try {
				if( showProgress ) {
					FileVersionInfo product = GetPrinterVersionInfo( pdfPrinterName );
					progress = new Form { Text = product.ProductName + " " + product.ProductVersion, Width = 400, Height = 100, FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = false, StartPosition = FormStartPosition.CenterScreen };
					progress.Controls.Add( new Label { Text = "Printing " + title + "...", Dock = DockStyle.Fill, Padding = new Padding( 12 ) } );
					progress.Show();
				}
				Task print = Task.Run( () => {
					Utility.Run( Ghostscript.GetExecutable( pdfPrinterName ), arguments.ToString(), timeoutMilliseconds );
					Utility.Run( "lp", "-d " + Utility.Quote( printerName ) + " -t " + Utility.Quote( title ) + " -- " + Utility.Quote( postscript ), 60000 );
				} );
				while( progress != null && !print.IsCompleted ) {
					Application.DoEvents();
					Thread.Sleep( 50 );
				}
				print.GetAwaiter().GetResult();
			}
			finally {
				if( progress != null ) progress.Dispose();
				File.Delete( postscript );
			}
		}

		/// <summary>
		/// Prints as PrintPdf does, with the printer's own page size.
		/// </summary>
		public static void PrintPdf2( string pdfFileName, PrinterSelection printerSelection, string printToPrinterName, string pdfPrinterName, bool showProgress, int bitsPerPixel, string documentName, int maxResolution, bool scaleToFit, int firstPage, int lastPage, int timeoutMilliseconds, string serial ) {
			PrintPdf( pdfFileName, printerSelection, printToPrinterName, pdfPrinterName, showProgress, bitsPerPixel, documentName, maxResolution, scaleToFit, firstPage, lastPage, timeoutMilliseconds, 0, 0 );
		}

		/// <summary>
		/// Signs with the certificate of a PKCS#12 file, and encrypts as Signature.EncryptPdf does.
		/// </summary>
		public static void SignPdf( string printerName, string inputFileName, string outputFileName, string certificateFileName, string certificatePassword, string signReason, string signContact, string signLocation, bool displaySignature, float signLLX, float signLLY, float signRUX, float signRUY, int signPage, string ownerPassword, string userPassword, EncryptionType encryptionType, bool allowAssembly, bool allowCopy, bool allowDegradedPrinting, bool allowFillIn, bool allowModifyAnnotations, bool allowModifyContents, bool allowPrinting, bool allowScreenReaders ) {
			X509Certificate2 certificate;
			try {
				certificate = new X509Certificate2( certificateFileName, certificatePassword, X509KeyStorageFlags.Exportable );
			}
			catch( CryptographicException ex ) {
				throw new Exception( "The certificate file '" + certificateFileName + "' could not be opened with the password given.", ex );
			}
			Signature.Sign( certificate, inputFileName, outputFileName, signReason, signContact, signLocation, displaySignature, signLLX, signLLY, signRUX, signRUY, signPage, ownerPassword, userPassword, encryptionType, allowAssembly, allowCopy, allowDegradedPrinting, allowFillIn, allowModifyAnnotations, allowModifyContents, allowPrinting, allowScreenReaders );
		}

		/// <summary>
		/// Encrypts a setting for the current user; the Base64 result fits in an ini value.
		/// </summary>
		public static string EncryptSetting( string input ) {
			return Convert.ToBase64String( ProtectedData.Protect( Encoding.UTF8.GetBytes( input ), null, DataProtectionScope.CurrentUser ) );
		}

		public static string DecryptSetting( string input ) {
			return Encoding.UTF8.GetString( ProtectedData.Unprotect( Convert.FromBase64String( input ), null, DataProtectionScope.CurrentUser ) );
		}

		/// <summary>
		/// Writes a value into an ini file, keeping the encoding of a file that exists; a new file is
		/// UTF-16 with a byte order mark.
		/// </summary>
		public static void WriteIniString( string fileName, string sectionName, string valueName, string value ) {
			ConfigurationFile config = LoadIni( fileName );
			config.WriteSetting( sectionName, valueName, value );
			config.Save();
		}

		public static string ReadIniString( string fileName, string sectionName, string valueName, string defaultValue ) {
			return LoadIni( fileName ).ReadSetting( sectionName, valueName, defaultValue );
		}

		/// <summary>
		/// The ini file read in its own encoding; a missing file gives an empty one.
		/// </summary>
		private static ConfigurationFile LoadIni( string fileName ) {
			ConfigurationFile config = new ConfigurationFile();
			config.FileName = fileName;
			if( File.Exists( fileName ) ) {
				config.Encoding = Configuration.DetectIniEncoding( fileName );
				config.Load();
			}
			return config;
		}
	}
}
