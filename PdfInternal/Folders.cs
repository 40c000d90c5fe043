using System;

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
	}
}
