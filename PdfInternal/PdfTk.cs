using System.IO;

namespace solroNor.PdfInternal
{
	public static class Superimpose
	{
		public enum SuperimposeLayer { Over, Under }
	}

	/// <summary>
	/// pdftk in the printer's program folder.
	/// </summary>
	public static class PdfTk
	{
		private static string GetPdfTkExecutable( string printerName ) { return PdfUtil.GetPrinterAppFolder( printerName ) + @"\pdftk\pdftk"; }

		/// <summary>
		/// Puts the superimpose file over (as a stamp) or under (as a background) each page of the
		/// input. The result is made in the work path under the session id, then moved to the output.
		/// </summary>
		public static void Superimpose( string inputFileName, string outputFileName, string superimposeFileName, Superimpose.SuperimposeLayer layer, string printerName, string sessionId, string workPath, int timeoutMilliseconds ) {
			foreach( string file in new[] { inputFileName, superimposeFileName } ) {
				if( !File.Exists( file ) ) throw new FileNotFoundException( "The file '" + file + "' does not exist.", file );
			}
			Directory.CreateDirectory( workPath );
			string workFile = Path.Combine( workPath, sessionId + "_superimpose.pdf" );
			string operation = layer == PdfInternal.Superimpose.SuperimposeLayer.Over ? "stamp" : "background";

			Utility.Run( GetPdfTkExecutable( printerName ), Utility.Quote( inputFileName ) + " " + operation + " " + Utility.Quote( superimposeFileName ) + " output " + Utility.Quote( workFile ), timeoutMilliseconds );
			if( File.Exists( outputFileName ) ) File.Delete( outputFileName );
			File.Move( workFile, outputFileName );
		}
	}
}
