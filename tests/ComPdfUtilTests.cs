/*
 * Tests ComPdfUtil with the program's printer "PDF Writer" and the system print queue "PDF". They
 * cover printer and converter lookups, the AllowExecute setting, merging, printing page ranges to
 * a queue that saves into the user's PDF folder, signing and encryption, INI files, setting
 * encryption and WaitForFile. The output is checked with external tools (pdfsig, qpdf, xdotool,
 * openssl, certmgr), which must be installed. The global settings file and the certificate added
 * to the user store are removed again by the tests that create them.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using solroNor.PdfWriter;
using Xunit;

namespace solroNor.Tests
{
	public class ComPdfUtilTests
	{
		readonly ComPdfUtil com = new ComPdfUtil();
		readonly string printer = "PDF Writer";

		static string Tool( string fileName, string arguments ) {
			string output;
			Helpers.Run( fileName, arguments, out output );
			return output;
		}

		[Fact]
		public void PrintersAndConverters() {
			Assert.Equal( printer, com.DefaultPrinterName );
			Assert.Contains( printer, com.GetCompatiblePrinters() );
			Assert.Equal( Helpers.Bin, com.GetPrinterAppFolder( printer ) );
			Assert.Equal( "7.0.0.0", com.GetPrinterVersion( printer ) );
			Assert.Equal( "PDF", com.GetWindowsDefaultPrinterName() );
			// The distiller name is expected to be trimmed and matched without regard to case, so
			// " GhostScript " counts.
			Assert.True( com.HasDistiller( printer, " GhostScript " ) );
			Assert.True( com.HasDistiller( printer, "pstill" ) );
			Assert.False( com.HasDistiller( printer, "normalizer" ) );
			Assert.False( com.HasDistiller( printer, "other" ) );

			// With no global settings AllowExecute is true. Writing AllowExecute=No to the
			// printer's global settings file turns it off. The file is then removed, and its
			// folder, which must be empty by then for Directory.Delete to succeed.
			Assert.True( com.AllowExecute( "Execute Printer" ) );
			var settings = new ComPdfSettings { PrinterName = "Execute Printer" };
			settings.SetValue( "AllowExecute", "No" );
			string global = settings.GetSettingsFilePathEx( "global" );
			settings.WriteSettingsFile( global );
			Assert.False( com.AllowExecute( "Execute Printer" ) );
			settings.RemoveSettingsFile( global );
			Directory.Delete( Path.GetDirectoryName( global ) );
		}

		[Fact]
		public void MergeJoinsAllPages() {
			string dir = Helpers.TempDir(), a = Helpers.MakePdf( dir, "a", "A1" ), b = Helpers.MakePdf( dir, "b", "B1", "B2" ), output = Path.Combine( dir, "out.pdf" );
			// Merging 1 and 2 pages gives 3. Merge2 takes a list separated by "|" and keeps
			// repeats, so a|b|a gives 1 + 2 + 1 = 4 pages.
			com.Merge( new[] { a, b }, output, printer, 60000 );
			Assert.Equal( 3, Helpers.PageCount( output ) );
			com.Merge2( a + "|" + b + "|" + a, output, printer, 60000 );
			Assert.Equal( 4, Helpers.PageCount( output ) );
			// Unlike ComPdfInternal, these failures are expected as the exact
			// FileNotFoundException, naming the missing file, and the exact TimeoutException.
			Assert.Contains( "missing.pdf", Assert.Throws<FileNotFoundException>( () => com.Merge2( a + "|" + Path.Combine( dir, "missing.pdf" ), output, printer, 60000 ) ).Message );
			Assert.Throws<TimeoutException>( () => com.Merge( new[] { a, b }, output, printer, 1 ) );
		}

		/// <summary>
		/// Polls the PDF folder in the user profile every 500 ms, up to 120 times (about a minute),
		/// for a PDF whose name contains the title. A match with no pages yet is polled again, and
		/// the method throws when nothing turns up.
		/// </summary>
		static string WaitForPrintedFile( string title ) {
			string folder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.UserProfile ), "PDF" );
			for( int i = 0; i < 120; i++ ) {
				string found = Directory.Exists( folder ) ? Directory.GetFiles( folder, "*" + title + "*.pdf" ).FirstOrDefault() : null;
				if( found != null && Helpers.PageCount( found ) > 0 ) return found;
				Thread.Sleep( 500 );
			}
			throw new Exception( "Nothing was printed as " + title );
		}

		[Fact]
		public void PrintPdfSendsThePageRangeToTheChosenQueue() {
			// The first eight hex digits of a new Guid make each title unique, so files left in
			// the PDF folder by earlier runs do not match.
			string dir = Helpers.TempDir(), pdf = Helpers.MakePdf( dir, "four", "P1", "P2", "P3", "P4" ), id = Guid.NewGuid().ToString( "N" ).Substring( 0, 8 );
			// Pages 2 to 3 of four give 2 pages. In the next call, first 4 with last 0 gives the
			// single last page, so a last page of 0 reads as the end of the document.
			com.PrintPdf( pdf, "Specific", "PDF", printer, true, 24, "specific" + id, 150, true, 2, 3, 60000 );
			Assert.Equal( 2, Helpers.PageCount( WaitForPrintedFile( "specific" + id ) ) );
			com.PrintPdfEx( pdf, "usedefault", null, printer, false, 8, "default" + id, 72, false, 4, 0, 60000, 300, 400 );
			Assert.Equal( 1, Helpers.PageCount( WaitForPrintedFile( "default" + id ) ) );

			// "ASK" opens a print dialog, so it runs on a task. The loop waits up to 60 × 500 ms
			// for a window titled exactly "Print", then presses Return in it to accept the dialog.
			// The range 1 to 0 prints all 4 pages.
			var ask = Task.Run( () => com.PrintPdf2( pdf, "ASK", "PDF", printer, false, 24, "ask" + id, 0, false, 1, 0, 60000, "serial" ) );
			for( int i = 0; i < 60 && !ask.IsCompleted && Tool( "xdotool", "search --name ^Print$" ).Trim() == ""; i++ ) Thread.Sleep( 500 );
			Thread.Sleep( 1000 );
			Tool( "xdotool", "search --name ^Print$ windowfocus key Return" );
			Assert.True( ask.Wait( 60000 ) );
			Assert.Equal( 4, Helpers.PageCount( WaitForPrintedFile( "ask" + id ) ) );

			// PrintFile reports an unknown queue by returning false, while PrintPdf throws an
			// Exception that names the queue.
			Assert.True( com.PrintFile( pdf, "PDF" ) );
			Assert.False( com.PrintFile( pdf, "No Such Queue" ) );
			Assert.Contains( "No Such Queue", Assert.Throws<Exception>( () => com.PrintPdf( pdf, "specific", "No Such Queue", printer, false, 24, "x", 0, false, 0, 0, 60000 ) ).Message );
		}

		[Fact]
		public void SignAndEncrypt() {
			string dir = Helpers.TempDir(), pdf = Helpers.MakePdf( dir, "in", "One", "Two" ), pfx = Path.Combine( dir, "c.pfx" );
			// A self-signed certificate for CN=Signer is packed into a PFX under the password
			// "secret", which the signing calls below use. The password "wrong" must fail with
			// "could not be opened".
			Tool( "openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=Signer -keyout \"" + dir + "/k.pem\" -out \"" + dir + "/c.pem\"" );
			Tool( "openssl", "pkcs12 -export -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -passout pass:secret -inkey \"" + dir + "/k.pem\" -in \"" + dir + "/c.pem\" -out \"" + pfx + "\"" );

			string signed = Path.Combine( dir, "signed.pdf" ), both = Path.Combine( dir, "both.pdf" );
			com.SignPdf( printer, pdf, signed, pfx, "secret", "Approved", "me@here", "Oslo", true, 100, 100, 300, 150, 2 );
			string sig = Tool( "pdfsig", "\"" + signed + "\"" );
			Assert.Contains( "Common Name: Signer", sig );
			Assert.Contains( "Signature is Valid", sig );
			com.SignPdfEx( printer, pdf, both, pfx, "secret", "r", "c", "l", false, 0, 0, 0, 0, 1, "owner", "user", "AES256", true, true, true, true, true, true, true, true );
			// AES256 encryption is expected to show as security handler revision R = 6 in qpdf's
			// output.
			Assert.Contains( "R = 6", Tool( "qpdf", "--show-encryption --password=owner \"" + both + "\"" ) );
			Assert.Contains( "could not be opened", Assert.Throws<Exception>( () => com.SignPdf( printer, pdf, signed, pfx, "wrong", "r", "c", "l", false, 0, 0, 0, 0, 1 ) ).Message );

			var certificate = new X509Certificate2( pfx, "secret" );
			// The PFX is added to the current user's My store so that lookup by thumbprint can
			// find it. The lower-case thumbprint and store name "my" must also be accepted, and
			// the finally block deletes the certificate even when an assertion fails.
			Tool( "certmgr", "-add -c -p secret My \"" + pfx + "\"" );
			try {
				string byThumbprint = Path.Combine( dir, "thumb.pdf" );
				com.SignPdfByThumbprint( printer, pdf, byThumbprint, certificate.Thumbprint.ToLower(), "my", "CurrentUser", "r", "c", "l", true, 50, 50, 250, 100, 1 );
				Assert.Contains( "Signature is Valid", Tool( "pdfsig", "\"" + byThumbprint + "\"" ) );
				com.SignPdfByThumbprintEx( printer, pdf, byThumbprint, certificate.Thumbprint, "My", "CurrentUser", "r", "c", "l", false, 0, 0, 0, 0, 1, "o", "", "128", true, true, true, true, true, true, true, true );
				// "128" encryption with an empty user password is expected to show as revision R =
				// 3. An unknown thumbprint must fail with "was not found".
				Assert.Contains( "R = 3", Tool( "qpdf", "--show-encryption --password=o \"" + byThumbprint + "\"" ) );
				Assert.Contains( "was not found", Assert.Throws<Exception>( () => com.SignPdfByThumbprint( printer, pdf, byThumbprint, "00FF", "My", "CurrentUser", "r", "c", "l", false, 0, 0, 0, 0, 1 ) ).Message );
			}
			finally {
				Tool( "certmgr", "-del -c My " + certificate.Thumbprint );
			}

			// qpdf prints the key in hex, so a 40-bit key (5 bytes) shows 10 digits and a 128-bit
			// key (16 bytes) shows 32. The AES types show as AESv2 and AESv3.
			foreach( var type in new[] { Tuple.Create( "40", "key = [0-9a-f]{10}\n" ), Tuple.Create( "128", "key = [0-9a-f]{32}\n" ), Tuple.Create( "aes128", "AESv2" ), Tuple.Create( "AES256", "AESv3" ) } ) {
				string encrypted = Path.Combine( dir, "enc" + type.Item1 + ".pdf" );
				com.EncryptPdf( printer, pdf, encrypted, "owner", "user", type.Item1, true, true, false, true, true, true, false, true );
				string info = Tool( "qpdf", "--show-encryption-key --show-encryption --password=owner \"" + encrypted + "\"" );
				Assert.Matches( type.Item2, info );
				Assert.Contains( "print low resolution: not allowed", info );
				Assert.Contains( "modify annotations: allowed", info );
			}
		}

		[Fact]
		public void IniSettingsAndWaitForFile() {
			string dir = Helpers.TempDir(), created = Path.Combine( dir, "new.ini" ), old = Path.Combine( dir, "old.ini" );
			com.WriteIniString( created, "Main", "Name", "Value" );
			// 0xFF is the first byte of the UTF-16 little-endian byte order mark, so a new INI
			// file is expected to be written as UTF-16 with a BOM. Section and key names are read
			// back without regard to case.
			Assert.Equal( 0xFF, File.ReadAllBytes( created )[0] );
			Assert.Equal( "Value", com.ReadIniString( created, "main", "name", "x" ) );
			Assert.Equal( "x", com.ReadIniString( Path.Combine( dir, "none.ini" ), "Main", "Name", "x" ) );

			// An existing UTF-16 file without a BOM must still begin with '[' after the write, so
			// no BOM is added, and both the old and the new key must be readable.
			File.WriteAllBytes( old, new System.Text.UnicodeEncoding( false, false ).GetBytes( "[Main]\r\nOld=1\r\n" ) );
			com.WriteIniString( old, "Main", "New", "2" );
			Assert.Equal( (byte)'[', File.ReadAllBytes( old )[0] );
			Assert.Equal( "1", com.ReadIniString( old, "Main", "Old", "x" ) );
			Assert.Equal( "2", com.ReadIniString( old, "Main", "New", "x" ) );

			// The encrypted setting must differ from the input, fit on one line and decrypt back
			// to the original.
			string encrypted = com.EncryptSetting( "pass word" );
			Assert.NotEqual( "pass word", encrypted );
			Assert.DoesNotContain( "\n", encrypted );
			Assert.Equal( "pass word", com.DecryptSetting( encrypted ) );

			string later = Path.Combine( dir, "later.txt" );
			// The file appears after about 500 ms, well within the 10 s wait. A file that never
			// appears makes the 300 ms wait return false.
			Task.Delay( 500 ).ContinueWith( t => File.WriteAllText( later, "x" ) );
			Assert.True( com.WaitForFile( later, 10000 ) );
			Assert.False( com.WaitForFile( Path.Combine( dir, "never.txt" ), 300 ) );
		}
	}
}
