/*
 * Tests ComPdfInternal against the printer named by PdfUtil.DefaultPrinterName. They cover
 * locating the converters under Helpers.Bin, stamping PDFs, the text of generated S-Lang scripts,
 * watermark sizes, PStill text and image output, the text macros and starting processes. Each test
 * calls the component directly and checks files in a folder from Helpers.TempDir, reading results
 * back with pdftotext, System.Drawing, sh and ps. Those tools must be on the path. The
 * Assert.Throws<Exception> checks match only the exact Exception type, so these methods are
 * expected to report failures as a plain Exception whose message names the underlying error.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using solroNor.PdfInternal;
using solroNor.PdfWriter;
using Xunit;

namespace solroNor.Tests
{
	public class ComPdfInternalTests
	{
		/// <summary>
		/// xUnit creates a new instance of the class for each Fact, so no test shares this object's
		/// state with another.
		/// </summary>
		readonly ComPdfInternal com = new ComPdfInternal();
		readonly string printer = PdfUtil.DefaultPrinterName;

		/// <summary>
		/// The "-" output argument makes pdftotext write the extracted text to standard output,
		/// which is what comes back through Helpers.Run. The path is quoted so that folders with
		/// spaces survive.
		/// </summary>
		static string Text( string pdf ) {
			string output;
			Helpers.Run( "pdftotext", "\"" + pdf + "\" -", out output );
			return output;
		}

		[Fact]
		public void ConvertersAreFoundInTheProgramFolder() {
			string path;
			int major, minor;
			Assert.True( com.GetGhostscriptExecutable( Helpers.Bin, out path, out major, out minor ) );
			// Ghostscript is expected under Bin\ghostscript\gs, in major version 9 or higher.
			Assert.Equal( Helpers.Bin + @"\ghostscript\gs", path );
			Assert.True( major >= 9 );
			Assert.True( com.GetPdfToPsExecutable( Helpers.Bin, out path, out major, out minor ) );
			Assert.True( major > 0 );
			// A folder from Helpers.TempDir is expected to hold neither converter, so both lookups
			// return false there.
			Assert.False( com.GetGhostscriptExecutable( Helpers.TempDir(), out path, out major, out minor ) );
			Assert.False( com.GetPdfToPsExecutable( Helpers.TempDir(), out path, out major, out minor ) );
			Assert.True( com.HasGhostscript( printer ) );
			Assert.True( com.HasPStill( printer ) );
			// For this printer only Ghostscript and PStill are expected, and DetectConverter is
			// expected to pick Ghostscript.
			Assert.False( com.HasNormalizer( printer ) );
			Assert.False( com.HasPdfPowerTool( printer ) );
			Assert.Equal( "ghostscript", com.DetectConverter( printer ) );
			Assert.Equal( Helpers.Bin + @"\pstill\pstill", com.GetPStillExecutable( printer ) );
		}

		[Fact]
		public void SuperimposePutsTheStampOverOrUnderEveryPage() {
			string dir = Helpers.TempDir(), input = Helpers.MakePdf( dir, "in", "Page one", "Page two" ), stamp = Helpers.MakePdf( dir, "stamp", "STAMPTEXT" );
			// The layer is given once in lower case and once in upper case, so the layer name must
			// be matched without regard to case.
			foreach( string layer in new[] { "over", "UNDER" } ) {
				string output = Path.Combine( dir, layer + ".pdf" );
				com.Superimpose( input, output, stamp, layer, printer, "s1", Path.Combine( dir, "work" ), 60000 );
				Assert.Equal( 2, Helpers.PageCount( output ) );
				string text = Text( output );
				Assert.Contains( "Page two", text );
				// Splitting on the stamp text gives three pieces when it occurs exactly twice,
				// once on each page of the two-page input.
				Assert.Equal( 3, text.Split( new[] { "STAMPTEXT" }, StringSplitOptions.None ).Length );
			}
			// An unknown layer and a 1 ms timeout are both expected to surface as a plain
			// Exception whose message carries the inner exception's type name.
			Assert.Contains( "ArgumentOutOfRangeException", Assert.Throws<Exception>( () => com.Superimpose( input, Path.Combine( dir, "x.pdf" ), stamp, "beside", printer, "s1", dir, 60000 ) ).Message );
			Assert.Contains( "TimeoutException", Assert.Throws<Exception>( () => com.Superimpose( input, Path.Combine( dir, "x.pdf" ), stamp, "over", printer, "s1", dir, 1 ) ).Message );
		}

		[Fact]
		public void SLangScriptsShowEveryArgument() {
			// The under layer is expected to hook BeginPage and the over layer EndPage. The
			// boolean of the Ex variant turns the rotation from 0 to 90.
			string under = com.SuperimposeSLang( "/tmp/s.pdf", "Under", 3 ), over = com.SuperimposeSLangEx( "/tmp/s.pdf", "over", 2, true );
			Assert.Contains( "\"/tmp/s.pdf\"", under );
			Assert.Contains( "BeginPage", under );
			Assert.Contains( "superimposePages = 3", under );
			Assert.Contains( "superimposeRotation = 0", under );
			Assert.Contains( "EndPage", over );
			Assert.Contains( "superimposeRotation = 90", over );

			// Offsets are appended after the base term, so left/top with 5 and -6 gives "x = 0 +
			// 5" and "y = PageHeight - stampHeight + -6". The top edge is measured down from
			// PageHeight, and bottom is y = 0.
			string left = com.WatermarkSLang( "/tmp/w.pdf", "over", 30, "normal", 100, 50, "left", "top", 5, -6 );
			Assert.Contains( "EndPage", left );
			Assert.Contains( "x = 0 + 5", left );
			Assert.Contains( "y = PageHeight - stampHeight + -6", left );
			Assert.Contains( "angle = 30", left );
			Assert.Contains( "stampWidth = 100", left );
			Assert.Contains( "stampHeight = 50", left );
			// A diagonal angle type replaces the 30 degrees passed in with atan2 of the page size.
			// The other diagonal is its negative. Both names are matched without regard to case.
			string center = com.WatermarkSLang( "/tmp/w.pdf", "under", 30, "LowerLeftToUpperRight", 100, 50, "center", "center", 0, 0 );
			Assert.Contains( "BeginPage", center );
			Assert.Contains( "x = (PageWidth - stampWidth) / 2", center );
			Assert.Contains( "y = (PageHeight - stampHeight) / 2", center );
			Assert.Contains( "angle = atan2(PageHeight, PageWidth)", center );
			string right = com.WatermarkSLang( "/tmp/w.pdf", "over", 30, "upperlefttolowerright", 100, 50, "right", "bottom", 0, 0 );
			Assert.Contains( "x = PageWidth - stampWidth", right );
			Assert.Contains( "y = 0", right );
			Assert.Contains( "angle = -atan2(PageHeight, PageWidth)", right );

			// The message for an invalid layer quotes the value. Each WatermarkSLang failure names
			// the argument that was rejected.
			Assert.Contains( "'middle'", Assert.Throws<Exception>( () => com.SuperimposeSLang( "s.pdf", "middle", 1 ) ).Message );
			Assert.Contains( "horizontal position", Assert.Throws<Exception>( () => com.WatermarkSLang( "w", "over", 0, "normal", 1, 1, "x", "top", 0, 0 ) ).Message );
			Assert.Contains( "vertical position", Assert.Throws<Exception>( () => com.WatermarkSLang( "w", "over", 0, "normal", 1, 1, "left", "x", 0, 0 ) ).Message );
			Assert.Contains( "layer", Assert.Throws<Exception>( () => com.WatermarkSLang( "w", "x", 0, "normal", 1, 1, "left", "top", 0, 0 ) ).Message );
			Assert.Contains( "angle type", Assert.Throws<Exception>( () => com.WatermarkSLang( "w", "over", 0, "x", 1, 1, "left", "top", 0, 0 ) ).Message );
		}

		[Fact]
		public void CreateWatermarkMakesAStampThatGrowsWithTheFont() {
			string dir = Helpers.TempDir(), small = Path.Combine( dir, "small.pdf" ), large = Path.Combine( dir, "large.pdf" );
			double width, height, largeWidth, largeHeight;
			com.Initialize( "registration" );
			// The colour is given once in upper-case and once in lower-case hex. Doubling the font
			// size from 20 to 40 must make the stamp more than 1.8 times wider and taller, which
			// leaves room for scaling that is not exactly linear.
			com.CreateWatermark( "CONFIDENTIAL", "Helvetica", 20, "#FF0000", 0, small, printer, dir, out width, out height );
			com.CreateWatermark( "CONFIDENTIAL", "Helvetica-Bold", 40, "#0000ff", 1.5f, large, printer, dir, out largeWidth, out largeHeight );
			Assert.Contains( "CONFIDENTIAL", Text( small ) );
			Assert.True( width > height && height > 10 );
			Assert.True( largeWidth > 1.8 * width && largeHeight > 1.8 * height );
		}

		[Fact]
		public void PStillExtractsTextAndRendersImagesAtTheResolution() {
			string dir = Helpers.TempDir(), pdf = Helpers.MakePdf( dir, "doc", "Hello PStill", "Page two" ), text = Path.Combine( dir, "doc.txt" );
			com.PostscriptToText( printer, dir, Path.Combine( dir, "doc.ps" ), text );
			Assert.Contains( "Hello PStill", File.ReadAllText( text ) );

			// A multi-page PDF with true gives numbered files (a1.jpg, a2.jpg), and a one-page PDF
			// with false gives c.jpg unnumbered. The format names "JPG", "jpeg" and "tiff" are
			// matched without regard to case.
			com.PdfToImages( printer, pdf, Path.Combine( dir, "a.jpg" ), "JPG", 36, true );
			com.PdfToImages( printer, Helpers.MakePdf( dir, "one", "One page" ), Path.Combine( dir, "c.jpg" ), "jpeg", 36, false );
			com.PdfToImages( printer, pdf, Path.Combine( dir, "b.tif" ), "tiff", 72, false );
			// Only three JPEG files may exist, so the TIFF call and the rejected PNG call must
			// write no .jpg.
			Assert.Equal( new[] { "a1.jpg", "a2.jpg", "c.jpg" }, Directory.GetFiles( dir, "*.jpg" ).Select( Path.GetFileName ).OrderBy( name => name ) );
			using( var first = Image.FromFile( Path.Combine( dir, "a1.jpg" ) ) )
			using( var second = Image.FromFile( Path.Combine( dir, "a2.jpg" ) ) )
			using( var tiff = Image.FromFile( Path.Combine( dir, "b.tif" ) ) ) {
				Assert.InRange( first.Width, 280, 310 );
				Assert.Equal( first.Size, second.Size );
				// The two pages hold different text, so their JPEG bytes must differ even though
				// the sizes match.
				Assert.NotEqual( File.ReadAllBytes( Path.Combine( dir, "a1.jpg" ) ), File.ReadAllBytes( Path.Combine( dir, "a2.jpg" ) ) );
				// At 72 dpi the TIFF must be twice as wide as the 36 dpi JPEG, within 2 pixels of
				// rounding, and must hold both pages as frames.
				Assert.InRange( tiff.Width - 2 * first.Width, -2, 2 );
				Assert.Equal( 2, tiff.GetFrameCount( System.Drawing.Imaging.FrameDimension.Page ) );
			}
			// An unsupported format throws ArgumentException before any output file is created.
			Assert.Throws<ArgumentException>( () => com.PdfToImages( printer, pdf, Path.Combine( dir, "c.png" ), "png", 72, false ) );
			Assert.False( File.Exists( Path.Combine( dir, "c.png" ) ) );
		}

		[Fact]
		public void MacrosTimestampTempFolderAndExecute() {
			// NowMacro replaces <now:FORMAT> in any case with the local time in that format, and
			// leaves <ticks> for TicksMacro.
			Assert.Equal( "at " + DateTime.Now.ToString( "yyyy" ) + " in " + DateTime.Now.ToString( "yyyy" ) + " <ticks>", com.NowMacro( "at <now:yyyy> in <NOW:yyyy> <ticks>" ) );
			Assert.True( long.Parse( com.TicksMacro( "<ticks>" ) ) > DateTime.Now.AddMinutes( -1 ).Ticks );
			int first = int.Parse( com.CounterMacro( "<counter>", "Counter Printer" ) );
			// Each CounterMacro call advances the printer's counter by one. Every tag in a single
			// call gets the same value, so if the first call gave 41, this call gives "n00042-42".
			Assert.Equal( "n" + ( first + 1 ).ToString( "D5" ) + "-" + ( first + 1 ), com.CounterMacro( "n<counter:D5>-<counter>", "Counter Printer" ) );
			Assert.InRange( DateTime.Parse( com.UtcTimestamp, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal ), DateTime.UtcNow.AddMinutes( -1 ), DateTime.UtcNow.AddMinutes( 1 ) );
			Assert.True( Directory.Exists( com.GetUserTempFolder( printer ) ) );

			string dir = Helpers.TempDir();
			// The command is expected to run in the given folder, since pwd writes dir. With true
			// in the seventh place the exit code 3 is returned.
			Assert.Equal( 3, com.Execute( "sh", "-c \"pwd > pwd.txt; exit 3\"", false, true, dir, "hidden", true, "normal" ) );
			Assert.Equal( dir, File.ReadAllText( Path.Combine( dir, "pwd.txt" ) ).Trim() );
			// With false in the seventh place the call returns 0 although the command exits 4. An
			// unknown window style and an unknown priority are accepted without an error.
			Assert.Equal( 0, com.Execute( "sh", "-c \"exit 4\"", false, true, dir, "unknown", false, "bogus" ) );
			com.Execute( "sh", "-c \"sleep 1; ps -o ni= -p $$ > ni.txt\"", false, true, dir, "normal", true, "BelowNormal" );
			// ps reports the niceness of the shell itself ($$). BelowNormal must give a positive
			// value, and an unknown priority name must leave it at 0.
			Assert.True( int.Parse( File.ReadAllText( Path.Combine( dir, "ni.txt" ) ).Trim() ) > 0 );
			com.Execute( "sh", "-c \"sleep 1; ps -o ni= -p $$ > ni.txt\"", false, true, dir, "bogus", true, "bogus" );
			Assert.Equal( 0, int.Parse( File.ReadAllText( Path.Combine( dir, "ni.txt" ) ).Trim() ) );
		}
	}
}
