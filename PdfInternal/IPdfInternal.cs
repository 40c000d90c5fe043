/*
 * Declares the dual COM interface through which COM clients, early-bound or late-bound through
 * IDispatch, reach the PdfInternal helpers: converter checks, superimposing and watermarking,
 * PStill conversions, macros and process start. Its members have the parameters of the static
 * methods in Ghostscript, Converter, PdfTk, PStill, Watermark, Folders, Macros and Utility, but
 * take strings where those take enums, such as the layer, angle type, positions, window style and
 * priority class. In a dual interface the member order fixes the vtable layout, so new members
 * belong at the end, since reordering breaks early-bound clients.
 */
using System.Runtime.InteropServices;

namespace solroNor.PdfWriter
{
	/// <summary>
	/// COM interface of ComPdfInternal.
	/// </summary>
	[Guid("0B7E4C52-3F1A-4E8D-A6C2-9D5B8F2E1A34"),InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IPdfInternal
	{
		/// <summary>
		/// PostscriptToText, PdfToImages and CreateWatermark here have no initialize argument,
		/// unlike their PStill and Watermark counterparts, so Initialize comes before them.
		/// </summary>
		void Initialize( string value );
		bool GetGhostscriptExecutable( string printerApplicationFolder, out string executablePath, out int majorVersion, out int minorVersion );
		void Superimpose( string inputFileName, string outputFileName, string superimposeFileName, string layer, string printerName, string sessionId, string workPath, int timeoutMilliseconds );
		/// <summary>
		/// isLandscape, added by SuperimposeSLangEx, turns each placed page by 90 degrees in the
		/// generated PStill script.
		/// </summary>
		string SuperimposeSLang( string superimposeFileName, string layer, int pageCount );
		string SuperimposeSLangEx( string superimposeFileName, string layer, int pageCount, bool isLandscape );
		bool HasGhostscript( string printerName );
		bool HasPStill( string printerName );
		bool HasNormalizer( string printerName );
		string DetectConverter( string printerName );
		/// <summary>
		/// width and height come back in points and are the values WatermarkSLang takes as
		/// stampWidth and stampHeight to centre or right-align the stamp.
		/// </summary>
		void CreateWatermark( string watermarkText, string fontName, float fontSize, string fontHtmlColor, float outlineWidth, string outputFileName, string printerName, string tempPath, out double width, out double height );
		string WatermarkSLang( string watermarkFileName, string layer, double watermarkAngle, string angleType, double stampWidth, double stampHeight, string horizontalPosition, string verticalPosition, double horizontalAdjustment, double verticalAdjustment );
		string GetPStillExecutable( string printerName );
		void PostscriptToText( string printerName, string tempFolder, string input, string output );
		void PdfToImages( string printerName, string inputFileName, string outputFileName, string imageFormat, int dpi, bool antialias );
		string UtcTimestamp { get; }
		string GetUserTempFolder( string printerName );
		string NowMacro( string macro );
		string TicksMacro( string macro );
		string CounterMacro( string macro, string printerName );
		int Execute( string fileName, string arguments, bool useShellExecute, bool createNoWindow, string workingDirectory, string windowStyle, bool waitForExit, string priorityClass );
		bool GetPdfToPsExecutable( string printerApplicationFolder, out string executablePath, out int majorVersion, out int minorVersion );
		bool HasPdfPowerTool( string printerName );
	}
}
