using System;
using System.IO;
using solroNor.PdfWriter;

namespace ComExample
{
	/// <summary>
	/// Does what a COM client of the library does: writes run-once settings for the default printer
	/// through the solroNor.PdfSettings class and shows the file that the printer will read.
	/// </summary>
	internal static class Program
	{
		private static void Main()
		{
			IPdfSettings settings = new ComPdfSettings();
			settings.SetValue( "Output", Path.Combine( Path.GetTempPath(), "example.pdf" ) );
			settings.SetValue( "ShowSettings", "never" );
			settings.WriteSettings( true );

			string path = settings.GetSettingsFilePath( true );
			Console.WriteLine( path );
			Console.Write( File.ReadAllText( path ) );
		}
	}
}
