/*
 * Exposes the PdfInternal helpers to COM clients. Each call turns plain strings into the library's
 * enums and passes the work on to Ghostscript, PdfTk, PStill, Converter, Watermark, Folders,
 * Macros or Utility. The only shared state is `_Initialize`. It is set by `Initialize` and handed
 * to `CreateWatermark`, `PostscriptToText` and `PdfToImages`, which receive "" if `Initialize` was
 * never called. Option strings are compared after `ToLower`, so case does not matter. Unknown
 * values throw in most methods, but `Execute` falls back to Normal and `DetectConverter` falls
 * back to "ghostscript".
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using solroNor.PdfInternal;

namespace solroNor.PdfWriter
{
	//
	// Class ComPdfInternal.
	//
	[ClassInterface(ClassInterfaceType.AutoDual),Guid("3CFE3347-3887-4257-A7A6-46600DF18DC1"),ProgId("solroNor.PdfInternal")]
	[ComVisible(true)]
	public class ComPdfInternal :IPdfInternal
	{
		#region IPdfInternal Members

		/// <summary>
		/// Stores the value for later calls rather than acting on it. The last value set is what
		/// `CreateWatermark`, `PostscriptToText` and `PdfToImages` pass on as their first argument.
		/// </summary>
		public void Initialize( string value ) { _Initialize = value; }

		public bool GetGhostscriptExecutable( string printerApplicationFolder, out string executablePath, out int majorVersion, out int minorVersion ) { return solroNor.PdfInternal.Ghostscript.GetGhostscriptExecutable( printerApplicationFolder, out executablePath, out majorVersion, out minorVersion ); }
	
		/// <summary>
		/// Only "over" and "under" are accepted, in any case, for example "Over". A null layer
		/// fails inside `ToLower`, and the catch below wraps that failure like any other.
		/// </summary>
		public void Superimpose( string inputFileName, string outputFileName, string superimposeFileName, string layer, string printerName, string sessionId, string workPath, int timeoutMilliseconds ) {

			try{
				switch( layer.ToLower() ) {
				case "over":
					PdfTk.Superimpose( inputFileName, outputFileName, superimposeFileName, PdfInternal.Superimpose.SuperimposeLayer.Over, printerName, sessionId, workPath, timeoutMilliseconds );
					break;
				case "under":
					PdfTk.Superimpose( inputFileName, outputFileName, superimposeFileName, PdfInternal.Superimpose.SuperimposeLayer.Under, printerName, sessionId, workPath, timeoutMilliseconds );
					break;
				default:
					throw new ArgumentOutOfRangeException("layer", "Valid values for layer are 'over' and 'under'." );
				}
			}
			catch( Exception ex ) {
				// Every failure, including the out-of-range layer, leaves as a plain `Exception`
				// whose message is the original's full `ToString` text (type, message and stack
				// trace). Callers therefore cannot catch it by its specific type.
				throw new Exception( ex.ToString() );
			}
		}

		public string SuperimposeSLang( string superimposeFileName, string layer, int pageCount ) {
			// Same as the extended call with `isLandscape` fixed to false.
			return SuperimposeSLangEx( superimposeFileName, layer, pageCount, false );
		}

		public string SuperimposeSLangEx( string superimposeFileName, string layer, int pageCount, bool isLandscape ) {
			PdfInternal.Superimpose.SuperimposeLayer superimposeLayer;
			switch( layer.ToLower() ) {
			case "under":
				superimposeLayer = PdfInternal.Superimpose.SuperimposeLayer.Under;
				break;
			case "over":
				superimposeLayer = PdfInternal.Superimpose.SuperimposeLayer.Over;
				break;
			default:
				// The message names `SuperimposeSLang` even when the caller used
				// `SuperimposeSLangEx`.
				throw new Exception( string.Format( "Unknown layer '{0}' in call to SuperimposeSLang. Valid layers are 'under' and 'over'.", layer ) );
			}

			// The return value is passed through from PStill unchanged.
			return PStill.SuperimposeSLang( superimposeFileName, superimposeLayer, pageCount, isLandscape );
		}

		public bool HasGhostscript( string printerName ) { return Converter.HasGhostscript( printerName ); }

		public bool HasPStill( string printerName ) { return Converter.HasPStill( printerName ); }

		public bool HasNormalizer( string printerName ) { return Converter.HasNormalizer( printerName ); }
		
		public string DetectConverter( string printerName ) {
			// Any converter type other than the three mapped here is reported as "ghostscript", so
			// that answer does not prove Ghostscript was found.
			switch( Converter.DetectConverter( printerName ) ){
			case Converter.ConverterType.Ghostscript:
				return "ghostscript";
			case Converter.ConverterType.PStill:
				return "pstill";
			case Converter.ConverterType.Normalizer:
				return "normalizer";
			default:
				return "ghostscript";
			}
		}

		public void CreateWatermark( string watermarkText, string fontName, float fontSize, string fontHtmlColor, float outlineWidth, string outputFileName, string printerName, string tempPath, out double width, out double height ) {
			// A fresh Watermark is built on each call, so nothing carries over between watermarks
			// except `_Initialize`.
			Watermark _watermark = new Watermark();

			_watermark.CreateWatermark( _Initialize, watermarkText, fontName, fontSize, fontHtmlColor, outlineWidth, outputFileName, printerName, tempPath, out width, out height );
		}

		/// <summary>
		/// The four option strings are checked in order: horizontal, vertical, layer, angle type.
		/// The first bad one throws, and the later ones are not checked. "center" is valid for both
		/// axes, so "Center"/"Center" maps to Center/Center.
		/// </summary>
		public string WatermarkSLang( string watermarkFileName, string layer, double watermarkAngle, string angleType, double stampWidth, double stampHeight, string horizontalPosition, string verticalPosition, double horizontalAdjustment, double verticalAdjustment ) {
			Watermark.WatermarkHorizontalPosition watermarkHorzPosition;
			switch( horizontalPosition.ToLower() ) {
			case "left":
				watermarkHorzPosition = Watermark.WatermarkHorizontalPosition.Left;
				break;
			case "center":
				watermarkHorzPosition = Watermark.WatermarkHorizontalPosition.Center;
				break;
			case "right":
				watermarkHorzPosition = Watermark.WatermarkHorizontalPosition.Right;
				break;
			default:
				throw new Exception( string.Format( "Unknown horizontal position '{0}'.", horizontalPosition ) );
			}
			Watermark.WatermarkVerticalPosition watermarkVertPosition;
			switch( verticalPosition.ToLower() ) {
			case "top":
				watermarkVertPosition = Watermark.WatermarkVerticalPosition.Top;
				break;
			case "center":
				watermarkVertPosition = Watermark.WatermarkVerticalPosition.Center;
				break;
			case "bottom":
				watermarkVertPosition = Watermark.WatermarkVerticalPosition.Bottom;
				break;
			default:
				throw new Exception( string.Format( "Unknown vertical position '{0}'.", verticalPosition ) );
			}
			PdfInternal.Superimpose.SuperimposeLayer superimposeLayer;
			switch( layer.ToLower() ) {
			case "over":
				superimposeLayer = PdfInternal.Superimpose.SuperimposeLayer.Over;
				break;
			case "under":
				superimposeLayer = PdfInternal.Superimpose.SuperimposeLayer.Under;
				break;
			default:
				throw new Exception( string.Format( "Unknown superimpose layer '{0}'.", layer ) );
			}
			Watermark.WatermarkAngleType watermarkAngleType;
			switch( angleType.ToLower() ) {
			case "lowerlefttoupperright":
				watermarkAngleType = Watermark.WatermarkAngleType.LowerLeftToUpperRight;
				break;
			case "upperlefttolowerright":
				watermarkAngleType = Watermark.WatermarkAngleType.UpperLeftToLowerRight;
				break;
			case "normal":
				watermarkAngleType = Watermark.WatermarkAngleType.Normal;
				break;
			default:
				throw new Exception( string.Format( "Unknown watermark angle type '{0}'.", angleType ) );
			}
			return PStill.WatermarkSLang( watermarkFileName, superimposeLayer, watermarkAngle, watermarkAngleType, stampWidth, stampHeight, watermarkHorzPosition, watermarkVertPosition, horizontalAdjustment, verticalAdjustment );
		}

		public string GetPStillExecutable( string printerName ) {
			return PStill.GetPStillExecutable( printerName );
		}

		public void PostscriptToText( string printerName, string tempFolder, string input, string output ) {
			PStill.PostscriptToText( _Initialize, printerName, tempFolder, input, output );
		}

		/// <summary>
		/// "jpg" and "jpeg" both mean JPEG, and "tif" and "tiff" both mean TIFF. Any other value,
		/// such as "png", throws an `ArgumentException` before PStill is called.
		/// </summary>
		public void PdfToImages( string printerName, string inputFileName, string outputFileName, string imageFormat, int dpi, bool antialias ) {

			PStill.ImageFormat format;
			switch( imageFormat.ToLower() ) {
			case "jpg":
			case "jpeg":
				format = PStill.ImageFormat.JPEG;
				break;
			case "tif":
			case "tiff":
				format = PStill.ImageFormat.TIFF;
				break;
			default:
				throw new ArgumentException( string.Format( "Image format '{0}' is not supported. Use jpeg or tiff instead.", imageFormat ) );
			}

			PStill.PdfToImages( _Initialize, printerName, inputFileName, outputFileName, format, dpi, antialias );
		}

		public string UtcTimestamp { get { return Utility.UtcTimestamp; } }

        public string GetUserTempFolder(string printerName)
        {
            return Folders.GetUserTempFolder(printerName);
        }

        public string NowMacro(string macro)
        {
            return Macros.Now(macro);
        }

        public string TicksMacro(string macro)
        {
            return Macros.Ticks(macro);
        }

        public string CounterMacro(string macro, string printerName)
        {
            return Macros.Counter(macro, printerName);
        }

        /// <summary>
        /// The window style and priority strings are trimmed and lowercased, so " High " maps to
        /// High. Unknown or empty text falls back to Normal instead of throwing. The process result
        /// comes back unchanged from `Utility.Execute`.
        /// </summary>
        public int Execute( string fileName,
							string arguments,
							bool useShellExecute,
							bool createNoWindow,
							string workingDirectory,
							string windowStyle,
							bool waitForExit,
							string priorityClass
						) {

			ProcessWindowStyle processWindowStyle;
			switch( windowStyle.ToLower().Trim() ){
			case "hidden":
				processWindowStyle = ProcessWindowStyle.Hidden;
				break;
			case "maximized":
				processWindowStyle = ProcessWindowStyle.Maximized;
				break;
			case "minimized":
				processWindowStyle = ProcessWindowStyle.Minimized;
				break;
			default:
				processWindowStyle = ProcessWindowStyle.Normal;
				break;
			}

			ProcessPriorityClass processPriorityClass;
			switch( priorityClass.ToLower().Trim() ){
			case "abovenormal":
				processPriorityClass = ProcessPriorityClass.AboveNormal;
				break;
			case "belownormal":
				processPriorityClass = ProcessPriorityClass.BelowNormal;
				break;
			case "high":
				processPriorityClass = ProcessPriorityClass.High;
				break;
			case "idle":
				processPriorityClass = ProcessPriorityClass.Idle;
				break;
			case "realtime":
				processPriorityClass = ProcessPriorityClass.RealTime;
				break;
			default:
				processPriorityClass = ProcessPriorityClass.Normal;
				break;
			}

			// An empty string from the caller reaches `Utility.Execute` as null, so empty and
			// missing values are treated the same downstream.
			if( string.IsNullOrEmpty( fileName ) ) fileName = null;
			if( string.IsNullOrEmpty( arguments ) ) arguments = null;
 
			return PdfInternal.Utility.Execute(	fileName,
												arguments,
												useShellExecute,
												createNoWindow,
												workingDirectory,
												processWindowStyle,
												waitForExit,
												processPriorityClass
										);
		}

		public bool GetPdfToPsExecutable( string printerApplicationFolder, out string executablePath, out int majorVersion, out int minorVersion ) { return solroNor.PdfInternal.PdfToPs.GetPdfToPsExecutable( printerApplicationFolder, out executablePath, out majorVersion, out minorVersion ); }

		public bool HasPdfPowerTool( string printerName ) { return solroNor.PdfInternal.PdfPowerTool.HasPdfPowerTool( printerName ); }
		#endregion

		/// <summary>
		/// Starts empty so the calls that use it get "" until `Initialize` runs.
		/// </summary>
		private string _Initialize = "";
	}
}
