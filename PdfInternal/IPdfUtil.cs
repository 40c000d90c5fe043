/*
 * Declares the dual COM interface for printer-level utilities: printing and waiting for files, the
 * printer's program folder and version, merging, printing PDFs to a printer, ini access, converter
 * checks, and signing and encrypting PDFs. The sign and encrypt members have the parameters of
 * PdfInternal.Signature, except that the encryption type is passed here as a string and there as
 * PdfUtil.EncryptionType. The member order fixes the vtable of this dual interface, so new members
 * go at the end.
 */
using System.Runtime.InteropServices;

namespace solroNor.PdfWriter
{
	/// <summary>
	/// COM interface of ComPdfUtil.
	/// </summary>
	[Guid("E3A9D1F6-7C24-4B8E-8F15-6A2D0C9B4E57"),InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IPdfUtil
	{
		bool PrintFile( string fileName, string printerName );
		bool WaitForFile( string path, int timeoutMilliseconds );
		string GetPrinterAppFolder( string printerName );
		string GetPrinterVersion( string printerName );
		string DefaultPrinterName { get; }
		void Merge( string[] inputFileNames, string outputFileName, string printerName, int timeoutMilliseconds );
		/// <summary>
		/// Merge2 differs from Merge only in taking the input file names as one string instead of
		/// an array.
		/// </summary>
		void Merge2( string inputFileNames, string outputFileName, string printerName, int timeoutMilliseconds );
		object[] GetCompatiblePrinters();
		string EncryptSetting( string input );
		string DecryptSetting( string input );
		/// <summary>
		/// PrintPdfEx has the parameters of PrintPdf plus pageWidth and pageHeight; PrintPdf2 has
		/// them plus serial.
		/// </summary>
		void PrintPdfEx( string pdfFileName, string printerSelection, string printToPrinterName, string pdfPrinterName, bool showProgress, int bitsPerPixel, string documentName, int maxResolution, bool scaleToFit, int firstPage, int lastPage, int timeoutMilliseconds, int pageWidth, int pageHeight );
		void PrintPdf( string pdfFileName, string printerSelection, string printToPrinterName, string pdfPrinterName, bool showProgress, int bitsPerPixel, string documentName, int maxResolution, bool scaleToFit, int firstPage, int lastPage, int timeoutMilliseconds );
		void PrintPdf2( string pdfFileName, string printerSelection, string printToPrinterName, string pdfPrinterName, bool showProgress, int bitsPerPixel, string documentName, int maxResolution, bool scaleToFit, int firstPage, int lastPage, int timeoutMilliseconds, string serial );
		/// <summary>
		/// The rectangle is in PDF points from the page's lower left corner. signPage counts from
		/// 1, and Signature.Sign treats any value below 1 as page 1, so 0 and 1 both sign the first
		/// page.
		/// </summary>
		void SignPdf( string printerName, string inputFileName, string outputFileName, string certificateFileName, string certificatePassword, string signReason, string signContact, string signLocation, bool displaySignature, float signLLX, float signLLY, float signRUX, float signRUY, int signPage );
		/// <summary>
		/// The Ex variants add the encryption parameters of EncryptPdf. An encryptionType of None
		/// leaves the signed file unencrypted and makes the passwords and permission flags have no
		/// effect.
		/// </summary>
		void SignPdfEx( string printerName, string inputFileName, string outputFileName, string certificateFileName, string certificatePassword, string signReason, string signContact, string signLocation, bool displaySignature, float signLLX, float signLLY, float signRUX, float signRUY, int signPage, string ownerPassword, string userPassword, string encryptionType, bool allowAssembly, bool allowCopy, bool allowDegradedPrinting, bool allowFillIn, bool allowModifyAnnotations, bool allowModifyContents, bool allowPrinting, bool allowScreenReaders );
		/// <summary>
		/// The store name and location are member names of StoreName and StoreLocation, matched
		/// ignoring case, for example "my" and "currentuser". Spaces in the thumbprint are removed
		/// before the search.
		/// </summary>
		void SignPdfByThumbprint( string printerName, string inputFileName, string outputFileName, string certificateThumbprint, string certificateStoreName, string certificateStoreLocation, string signReason, string signContact, string signLocation, bool displaySignature, float signLLX, float signLLY, float signRUX, float signRUY, int signPage );
		void SignPdfByThumbprintEx( string printerName, string inputFileName, string outputFileName, string certificateThumbprint, string certificateStoreName, string certificateStoreLocation, string signReason, string signContact, string signLocation, bool displaySignature, float signLLX, float signLLY, float signRUX, float signRUY, int signPage, string ownerPassword, string userPassword, string encryptionType, bool allowAssembly, bool allowCopy, bool allowDegradedPrinting, bool allowFillIn, bool allowModifyAnnotations, bool allowModifyContents, bool allowPrinting, bool allowScreenReaders );
		/// <summary>
		/// allowDegradedPrinting alone permits printing, but not at full quality, and an empty
		/// password leaves that password unset.
		/// </summary>
		void EncryptPdf( string printerName, string inputFileName, string outputFileName, string ownerPassword, string userPassword, string encryptionType, bool allowAssembly, bool allowCopy, bool allowDegradedPrinting, bool allowFillIn, bool allowModifyAnnotations, bool allowModifyContents, bool allowPrinting, bool allowScreenReaders );
		void WriteIniString( string fileName, string sectionName, string valueName, string value );
		string ReadIniString( string fileName, string sectionName, string valueName, string defaultValue );
		bool HasDistiller( string printerName, string distillerType );
		string GetWindowsDefaultPrinterName();
		bool AllowExecute( string printerName );
	}
}
