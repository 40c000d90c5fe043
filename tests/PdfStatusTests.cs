/*
 * Checks that PdfStatus reads the same status file in each of five encodings: UTF-16 in either
 * byte order, UTF-8 with a byte order mark, UTF-16 little-endian without one, and the system
 * default code page. The non-ASCII message text must survive each one.
 */
using System.IO;
using System.Text;
using solroNor.PdfWriter;
using Xunit;

namespace solroNor.Tests
{
	public class PdfStatusTests
	{
		[Fact]
		public void StatusLoadsInEveryDetectedEncoding() {
			string text = "[Status]\r\nErrors=1\r\nFileCount=2\r\nPageCount=3\r\nMessageCode=4\r\nMessageText=Ærlig talt\r\n[Files]\r\nFile1=a.pdf\r\nFile2=b.pdf\r\nFile4=d.pdf\r\n";
			// UnicodeEncoding(false, false) writes no preamble, so that case has to be recognised
			// from the bytes alone.
			var encodings = new Encoding[] { new UnicodeEncoding( false, true ), new UnicodeEncoding( true, true ), new UTF8Encoding( true ), new UnicodeEncoding( false, false ), Encoding.Default };
			foreach( Encoding encoding in encodings ) {
				string path = Path.Combine( Helpers.TempDir(), "status.ini" );
				byte[] preamble = encoding.GetPreamble(), body = encoding.GetBytes( text );
				using( var stream = File.Create( path ) ) { stream.Write( preamble, 0, preamble.Length ); stream.Write( body, 0, body.Length ); }

				var status = new PdfStatus( path );
				Assert.Equal( new[] { 1, 2, 3, 4 }, new[] { status.Errors, status.FileCount, status.PageCount, status.MessageCode } );
				Assert.Equal( "Ærlig talt", status.MessageText );
				// Only a.pdf and b.pdf come back. File4 is left out, since FileCount is 2 and
				// there is no File3.
				Assert.Equal( new[] { "a.pdf", "b.pdf" }, status.Files );
			}
		}
	}
}
