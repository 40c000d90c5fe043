/*
 * Checks how ExtendedMailMessage rewrites resource references in HTML. MakePathsAbsolute resolves
 * relative src, background and href values against a folder or a URL. EmbedFiles turns links to
 * local files into linked resources of a single HTML alternate view, and replaces each link with a
 * numbered cid reference.
 */
using System.IO;
using System.Linq;
using solroNor.PdfWriter;
using Xunit;

namespace solroNor.Tests
{
	public class ExtendedMailMessageTests
	{
		[Fact]
		public void RelativePathsBecomeAbsoluteAgainstFolderAndUrlBases() {
			// Only the relative path changes. The cid:, http: and drive-rooted values are left as
			// they are, and the img inside an HTML comment is gone from the output.
			string html = "<img src=\"img/a.gif\"><body background='b.png'><img src=\"cid:1\"><img src=\"http://x.org/c.gif\"><img src=\"C:\\d.gif\"><!-- <img src=\"old.gif\"> -->";
			string folder = ExtendedMailMessage.MakePathsAbsolute( html, @"C:\Docs" );
			// Against a folder base the parts are joined with backslashes, so img/a.gif becomes
			// C:\Docs\img\a.gif.
			Assert.Contains( "src=\"C:\\Docs\\img\\a.gif\"", folder );
			Assert.Contains( "src=\"cid:1\"", folder );
			Assert.Contains( "src=\"http://x.org/c.gif\"", folder );
			Assert.Contains( "src=\"C:\\d.gif\"", folder );
			Assert.DoesNotContain( "old.gif", folder );

			string url = ExtendedMailMessage.MakePathsAbsolute( html + "<link href=\\css\\s.css>", "http://site.org/docs" );
			Assert.Contains( "src=\"http://site.org/docs/img/a.gif\"", url );
			Assert.Contains( "href=\"http://site.org/css/s.css\"", url );
		}

		[Fact]
		public void LinkedLocalFilesAreEmbeddedOnceWithTheirMediaType() {
			// The upper-case extension a.GIF checks that choosing the media type ignores case.
			string dir = Helpers.TempDir(), gif = Path.Combine( dir, "a.GIF" ), css = Path.Combine( dir, "s.css" ), bin = Path.Combine( dir, "d.dat" );
			File.WriteAllText( gif, "GIF89a" );
			File.WriteAllText( css, "p{}" );
			File.WriteAllText( bin, "x" );
			// The gif is linked twice, the .dat file without quotes, one file does not exist, one
			// value is already a cid: reference, and one link sits inside an HTML comment.
			var message = new ExtendedMailMessage {
				Body = "<img src=\"" + gif + "\"><table background=\"" + gif + "\"><link href='" + css + "'><img src=" + bin + "><img src=\"" + Path.Combine( dir, "none.png" ) + "\"><img src=\"cid:x\"><!-- <img src=\"" + css + "x\"> -->"
			};
			message.EmbedFiles();

			var view = message.AlternateViews.Single();
			string body = new StreamReader( view.ContentStream ).ReadToEnd();
			Assert.Equal( "text/html", view.ContentType.MediaType );
			// Both references to the gif become cid:1, so a file linked twice is embedded once.
			Assert.Equal( 2, body.Split( new[] { "\"cid:1\"" }, System.StringSplitOptions.None ).Length - 1 );
			Assert.Contains( "href=\"cid:2\"", body );
			// The missing none.png still gets cid:4 in the body, but only the three files that
			// exist become linked resources, numbered 1 to 3.
			Assert.Contains( "src=\"cid:4\"", body );
			Assert.Contains( "src=\"cid:x\"", body );
			// No local path is left in the body, including the one that was inside the HTML
			// comment.
			Assert.DoesNotContain( dir, body );
			var types = view.LinkedResources.ToDictionary( r => r.ContentId, r => r.ContentType.MediaType );
			Assert.Equal( new[] { "1", "2", "3" }, types.Keys.OrderBy( k => k ) );
			Assert.Equal( "image/gif", types["1"] );
			Assert.Equal( "text/css", types["2"] );
			// An extension with no known media type falls back to application/octet-stream.
			Assert.Equal( "application/octet-stream", types["3"] );
		}
	}
}
