/*
 * Checks how PdfPrinting.PrintPdf handles bad paths, what PrinterHelper reports about the system
 * print queues, and that the PrintPdf program fails when run with input and printer arguments.
 */
using System;
using System.IO;
using Xunit;

namespace solroNor.Tests
{
	public class PrintPdfTests
	{
		[Fact]
		public void TheProgramStopsAtTheFirstHiddenString() {
			string output;
			// A nonzero exit code and the expected message in the combined output are both
			// required.
			Assert.NotEqual( 0, Helpers.Run( "mono", "\"" + Path.Combine( Helpers.Bin, "PrintPdf.exe" ) + "\" input=/tmp/a.pdf printer=PDF", out output ) );
			Assert.Contains( "string table of this program is not part of this source", output );
		}

		[Fact]
		public void InvalidPathsThrowAndAMissingInputReturnsSilently() {
			// An empty input path, or an output path that contains a null character, throws
			// ArgumentException.
			Assert.Throws<ArgumentException>( () => PdfPrinting.PrintPdf( "", "PDF", null, null, 0, 0, null, null ) );
			Assert.Throws<ArgumentException>( () => PdfPrinting.PrintPdf( "/tmp/a.pdf", "PDF", null, null, 0, 0, null, "a\0b.ps" ) );
			// A missing input file returns without an exception.
			PdfPrinting.PrintPdf( Path.Combine( Helpers.TempDir(), "missing.pdf" ), "PDF", null, null, 1, 2, null, "" );
		}

		[Fact]
		public void PrintersAreTheSystemQueues() {
			// These checks need a system print queue named PDF that is also the default printer.
			Assert.True( PrinterHelper.IsInstalled( "PDF" ) );
			Assert.False( PrinterHelper.IsInstalled( "No Such Queue" ) );
			Assert.Equal( "PDF", PrinterHelper.GetDefaultPrinter() );
		}
	}
}
