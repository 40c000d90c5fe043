using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using solroNor.PdfWriter;

namespace solroNor.PdfInternal
{
	/// <summary>
	/// Replaces the macro tags &lt;now&gt;, &lt;ticks&gt; and &lt;counter&gt; in a text, each with an
	/// optional .NET format after a colon, as in &lt;now:yyyy-MM-dd&gt;.
	/// </summary>
	public static class Macros
	{
		public static string Now( string macro ) {
			DateTime now = DateTime.Now;
			return Replace( macro, "now", format => now.ToString( format, CultureInfo.CurrentCulture ) );
		}

		public static string Ticks( string macro ) {
			long ticks = DateTime.Now.Ticks;
			return Replace( macro, "ticks", format => ticks.ToString( format, CultureInfo.CurrentCulture ) );
		}

		/// <summary>
		/// The counter is kept per printer in counter.txt in the printer's user data folder, and goes
		/// up by one on every call.
		/// </summary>
		public static string Counter( string macro, string printerName ) {
			PdfSettings settings = new PdfSettings();
			settings.PrinterName = printerName;
			string counterFile = Path.GetDirectoryName( settings.GetSettingsFilePath( PdfSettingsFileType.User ) ) + @"\counter.txt";

			long counter = 0;
			if( File.Exists( counterFile ) ) long.TryParse( File.ReadAllText( counterFile ).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out counter );
			counter++;
			Directory.CreateDirectory( Path.GetDirectoryName( counterFile ) );
			File.WriteAllText( counterFile, counter.ToString( CultureInfo.InvariantCulture ) );

			return Replace( macro, "counter", format => counter.ToString( format, CultureInfo.CurrentCulture ) );
		}

		private static string Replace( string macro, string tag, Func<string, string> value ) {
			return Regex.Replace( macro, "<" + tag + "(?::([^>]*))?>", m => value( m.Groups[1].Success ? m.Groups[1].Value : null ), RegexOptions.IgnoreCase );
		}
	}
}
