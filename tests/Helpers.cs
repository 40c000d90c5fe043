/*
 * Provides shared test helpers: a fresh temporary folder for each call, running an external
 * program with its output captured and a timeout, and making and measuring PDFs with the
 * Ghostscript and pdfinfo command-line tools.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace solroNor.Tests
{
	static class Helpers
	{
		/// <summary>
		/// Folder of the test assembly, found from its CodeBase URI; the tests start Port.exe and
		/// PrintPdf.exe from there.
		/// </summary>
		public static string Bin { get { return Path.GetDirectoryName( new Uri( typeof( Helpers ).Assembly.CodeBase ).LocalPath ); } }

		public static string TempDir() {
			// A new GUID for each call gives each test its own folder. The folders are not deleted
			// afterwards.
			string dir = Path.Combine( Path.GetTempPath(), "solroNorTests", Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( dir );
			return dir;
		}

		/// <summary>Runs a program; returns its exit code, or -1 when it is still running at the timeout (it is then killed).</summary>
		public static int Run( string fileName, string arguments, out string output, int timeoutMilliseconds = 60000 ) {
			var info = new ProcessStartInfo( fileName, arguments ) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using( var p = Process.Start( info ) ) {
				// Both streams are read asynchronously before waiting, because a child process
				// that fills a pipe nobody reads blocks and never exits.
				var stderr = p.StandardError.ReadToEndAsync();
				var stdout = p.StandardOutput.ReadToEndAsync();
				// On timeout the output is empty, so callers that parse it find nothing.
				if( !p.WaitForExit( timeoutMilliseconds ) ) { p.Kill(); output = ""; return -1; }
				// All of stdout comes before all of stderr; the two streams are not interleaved.
				output = stdout.Result + stderr.Result;
				return p.ExitCode;
			}
		}

		public static int PageCount( string pdf ) {
			string output;
			Run( "pdfinfo", "\"" + pdf + "\"", out output );
			foreach( string line in output.Split( '\n' ) )
				if( line.StartsWith( "Pages:" ) ) return int.Parse( line.Substring( 6 ).Trim() );
			// -1 means pdfinfo gave no Pages line, for example when the file is not a PDF.
			return -1;
		}

		/// <summary>Writes a PDF of the given pages, each showing its text, with Ghostscript.</summary>
		public static string MakePdf( string folder, string name, params string[] pageTexts ) {
			string ps = Path.Combine( folder, name + ".ps" ), pdf = Path.Combine( folder, name + ".pdf" );
			string text = "%!PS\n";
			// Each text becomes one page: 24-point Helvetica, a move to 72,700, the text inside
			// PostScript parentheses, then showpage.
			foreach( string page in pageTexts ) text += "/Helvetica findfont 24 scalefont setfont 72 700 moveto (" + page + ") show showpage\n";
			File.WriteAllText( ps, text );
			string output;
			// The Ghostscript exit code is not checked, and the PDF path is returned either way.
			Run( "gs", "-q -dNOPAUSE -dBATCH -sDEVICE=pdfwrite -sOutputFile=\"" + pdf + "\" \"" + ps + "\"", out output );
			return pdf;
		}
	}
}
