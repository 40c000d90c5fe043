/*
 * Runs Port.exe under mono to check its moverunonce command. The command moves a printer's
 * run-once settings into a session folder, taking the document's own file when there is one and
 * otherwise the general file. The file it leaves behind stays in place. Wrong arguments leave a
 * notice window open.
 */
using System.IO;
using System.Threading;
using solroNor.PdfWriter;
using Xunit;

namespace solroNor.Tests
{
	public class PortTests
	{
		const string Printer = "Port Test Printer";

		static string RunPort( string arguments, int timeoutMilliseconds = 60000 ) {
			string output;
			Assert.Equal( 0, Helpers.Run( "mono", "\"" + Path.Combine( Helpers.Bin, "Port.exe" ) + "\" " + arguments, out output, timeoutMilliseconds ) );
			return output;
		}

		/// <summary>
		/// A null document name writes the general run-once file. The stored Document value shows
		/// afterwards which file was moved.
		/// </summary>
		static string WriteRunOnce( string documentName ) {
			var settings = new PdfSettings { PrinterName = Printer };
			settings.SetValue( "Document", documentName ?? "general" );
			string path = settings.GetSettingsFilePath( PdfSettingsFileType.RunOnce, documentName );
			settings.WriteSettings( path );
			return path;
		}

		[Fact]
		public void MoveRunOnceMovesTheDocumentFileElseTheGeneralOne() {
			string session = Helpers.TempDir(), moved = Path.Combine( session, "runonce.ini" );
			string general = WriteRunOnce( null ), document = WriteRunOnce( "My Doc" );

			// Both files exist; the document's file is moved and the general one stays.
			RunPort( "moverunonce \"" + Printer + "\" \"My Doc\" \"" + session + "\"" );
			Assert.False( File.Exists( document ) );
			Assert.True( File.Exists( general ) );
			var settings = new PdfSettings { PrinterName = Printer };
			settings.LoadSettings( moved );
			Assert.Equal( "My Doc", settings.GetValue( "Document" ) );

			File.Delete( moved );
			// Other Doc has no file of its own, so the general file is moved instead.
			RunPort( "moverunonce \"" + Printer + "\" \"Other Doc\" \"" + session + "\"" );
			Assert.False( File.Exists( general ) );
			settings.LoadSettings( moved );
			Assert.Equal( "general", settings.GetValue( "Document" ) );

			general = WriteRunOnce( null );
			// When the session folder does not exist, nothing is moved and the general file stays,
			// yet the command still exits with 0.
			RunPort( "moverunonce \"" + Printer + "\" \"Other Doc\" \"" + Path.Combine( session, "missing" ) + "\"" );
			Assert.True( File.Exists( general ) );
			File.Delete( general );
		}

		[Fact]
		public void WrongArgumentsShowANotice() {
			foreach( string arguments in new[] { "moverunonce", "copy a b c" } ) {
				string output = "";
				using( var port = System.Diagnostics.Process.Start( "mono", "\"" + Path.Combine( Helpers.Bin, "Port.exe" ) + "\" " + arguments ) ) {
					// The notice is found by listing the X window tree every half second, for up
					// to about 30 seconds, until its title appears.
					for( int i = 0; i < 60 && !output.Contains( "PDF Writer 7.0.0.0" ); i++ ) {
						Thread.Sleep( 500 );
						Helpers.Run( "xwininfo", "-root -tree", out output );
					}
					// The notice keeps the program running, so it must still be alive, and it is
					// killed here.
					Assert.False( port.HasExited );
					port.Kill();
				}
				Assert.Contains( "\"PDF Writer 7.0.0.0\"", output );
			}
		}
	}
}
