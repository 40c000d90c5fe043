using System;
using System.IO;

namespace solroNor.PdfInternal
{
	/// <summary>
	/// The folders a printer keeps its files in. Every printer uses the system's and the current
	/// user's folders.
	/// </summary>
	public static class Folders
	{
		public static string GetCommonApplicationDataFolder( string printerName ) { return Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ); }

		public static string GetApplicationDataFolder( string printerName ) { return Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ); }

		public static string GetLocalApplicationDataFolder( string printerName ) { return Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ); }

		/// <summary>
		/// The printer's folder for temporary files of the current user; it is created when missing.
		/// </summary>
		public static string GetUserTempFolder( string printerName ) {
			string folder = Path.Combine( Path.GetTempPath(), "PDF Writer", Uri.EscapeDataString( printerName ) );
			Directory.CreateDirectory( folder );
			return folder;
		}
	}
}
