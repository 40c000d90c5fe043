/*
 * Exposes the static PdfUtil helpers to COM clients as instance methods of one creatable class.
 * Values that COM callers pass as text, such as the printer choice, the encryption strength and
 * the distiller kind, become PdfUtil's enums here, and a pipe-separated name list becomes an
 * array. The shorter methods fill in defaults and call their Ex counterparts, which call PdfUtil
 * or Signature. The class has no fields, so calls share no state and need no set order.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Management;


using solroNor.PdfInternal;

namespace solroNor.PdfWriter
{
	/// <summary>
	/// Utility class for solroNor COM callers
	/// </summary>
	[Guid("A80AD437-5DC9-4E41-9B4A-71F2D29F8D2D")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ProgId("solroNor.PdfUtil")]
	[ComVisible(true)]
	public class ComPdfUtil : IPdfUtil
	{
		/// <summary>
		/// Returns false without spooling when no installed printer has exactly this name;
		/// otherwise hands the file to lp with a one-minute limit and returns true.
		/// </summary>
		public bool PrintFile(string fileName, string printerName)
		{
			return PdfUtil.PrintFile(fileName, printerName);
		}
		/// <summary>
		/// Polls every 100 ms until the file exists and opens with no sharing, giving true, or
		/// until timeoutMilliseconds has passed, giving false.
		/// </summary>
		public bool WaitForFile(string path, int timeoutMilliseconds)
		{
			return PdfUtil.WaitForFile(path, timeoutMilliseconds);
		}
		/// <summary>
		/// Resolved from the location of the loaded assembly that holds PdfUtil.
		/// </summary>
		public string GetPrinterAppFolder(string printerName)
		{
			return PdfUtil.GetPrinterAppFolder(printerName);
		}
		/// <summary>
		/// The file version of solroNor.PdfWriter.dll found in that folder.
		/// </summary>
		public string GetPrinterVersion(string printerName)
		{
			return PdfUtil.GetPrinterVersion(printerName);
		}
		public string DefaultPrinterName
		{
			get
			{
				return PdfUtil.DefaultPrinterName;
			}
		}
		/// <summary>
		/// The names are copied into a new array before merging; a null entry throws
		/// NullReferenceException on ToString. PdfUtil.Merge checks that every file exists before
		/// Ghostscript runs, and it keeps their order.
		/// </summary>
		public void Merge(string [] inputFileNames, string outputFileName, string printerName, int timeoutMilliseconds)
		{
			string [] names = new string[inputFileNames.Length];
			for (int i = 0; i < inputFileNames.Length; i++)
			{
				names[i] = inputFileNames[i].ToString();
			}
			PdfUtil.Merge(names, outputFileName, printerName, timeoutMilliseconds);
		}
		/// <summary>
		/// Takes the names as one string split on '|', so "a.pdf|b.pdf" gives two files; a doubled
		/// or trailing separator yields an empty name, which fails the existence check with
		/// FileNotFoundException.
		/// </summary>
		public void Merge2(string inputFileNames, string outputFileName, string printerName, int timeoutMilliseconds)
		{
			string [] names = inputFileNames.Split('|');
			Merge(names, outputFileName, printerName, timeoutMilliseconds);
		}
		/// <summary>
		/// Copies the names into an object array for COM callers: one name per subfolder of the PDF
		/// Writer data folder, with escapes undone.
		/// </summary>
		public object [] GetCompatiblePrinters()
		{
			string [] printers = PdfUtil.GetCompatiblePrinters();
			object [] results = new object[printers.Length];
			for (int i = 0; i < printers.Length; i++)
			{
				results[i] = printers[i];
			}
			return results;
		}
		/// <summary>
		/// Protected with DPAPI in the current-user scope, so only the same user account can
		/// decrypt it; the result is Base64 text.
		/// </summary>
		public string EncryptSetting(string input)
		{
			return PdfUtil.EncryptSetting(input);
		}
		public string DecryptSetting(string input)
		{
			return PdfUtil.DecryptSetting(input);
		}

		/// <summary>
		/// Matches the printer choice as text regardless of case: usedefault, ask or specific; any
		/// other text keeps UseDefault, and null throws on ToLower. A page number of 0 leaves that
		/// end of the range open, and the page size in points applies only when width and height
		/// are both above 0.
		/// </summary>
		public void PrintPdfEx(string pdfFileName, string printerSelection, string printToPrinterName, string pdfPrinterName, bool showProgress, int bitsPerPixel, string documentName, int maxResolution, bool scaleToFit, int firstPage, int lastPage, int timeoutMilliseconds, int pageWidth, int pageHeight)
		{
			PdfUtil.PrinterSelection selection = PdfUtil.PrinterSelection.UseDefault;
			switch (printerSelection.ToLower())
			{
				case "usedefault":
					selection = PdfUtil.PrinterSelection.UseDefault;
					break;
				case "ask":
					selection = PdfUtil.PrinterSelection.Ask;
					break;
				case "specific":
					selection = PdfUtil.PrinterSelection.Specific;
					break;
			}

			PdfUtil.PrintPdf(pdfFileName, selection, printToPrinterName, pdfPrinterName, showProgress, bitsPerPixel, documentName, maxResolution, scaleToFit, firstPage, lastPage, timeoutMilliseconds, pageWidth, pageHeight);
		}

		/// <summary>
		/// Passes a page size of 0 by 0, so the PostScript keeps the target printer's own page
		/// size.
		/// </summary>
		public void PrintPdf(string pdfFileName, string printerSelection, string printToPrinterName, string pdfPrinterName, bool showProgress, int bitsPerPixel, string documentName, int maxResolution, bool scaleToFit, int firstPage, int lastPage, int timeoutMilliseconds)
		{
			PrintPdfEx(pdfFileName, printerSelection, printToPrinterName, pdfPrinterName, showProgress, bitsPerPixel, documentName, maxResolution, scaleToFit, firstPage, lastPage, timeoutMilliseconds, 0, 0);
		}

		/// <summary>
		/// Parses the printer choice as PrintPdfEx does and forwards the rest, serial included, to
		/// PdfUtil.PrintPdf2.
		/// </summary>
		public void PrintPdf2(string pdfFileName, string printerSelection, string printToPrinterName, string pdfPrinterName, bool showProgress, int bitsPerPixel, string documentName, int maxResolution, bool scaleToFit, int firstPage, int lastPage, int timeoutMilliseconds, string serial)
		{
			PdfUtil.PrinterSelection selection = PdfUtil.PrinterSelection.UseDefault;
			switch (printerSelection.ToLower())
			{
				case "usedefault":
					selection = PdfUtil.PrinterSelection.UseDefault;
					break;
				case "ask":
					selection = PdfUtil.PrinterSelection.Ask;
					break;
				case "specific":
					selection = PdfUtil.PrinterSelection.Specific;
					break;
			}
			PdfUtil.PrintPdf2(pdfFileName, selection, printToPrinterName, pdfPrinterName, showProgress, bitsPerPixel, documentName, maxResolution, scaleToFit, firstPage, lastPage, timeoutMilliseconds, serial);
		}
		/// <summary>
		/// Signs without encryption: null passwords and a null encryption type, which maps to None,
		/// with every permission allowed.
		/// </summary>
		public void SignPdf(string printerName, string inputFileName, string outputFileName, string certificateFileName, string certificatePassword, string signReason, string signContact, string signLocation, bool displaySignature, float signLLX, float signLLY, float signRUX, float signRUY, int signPage)
		{
			SignPdfEx(printerName, inputFileName, outputFileName, certificateFileName, certificatePassword, signReason, signContact, signLocation, displaySignature, signLLX, signLLY, signRUX, signRUY, signPage, null /* ownerPassword */, null  /* userPassword */, null /* encryptionType */, true /* allowAssembly */, true /* allowCopy */, true /* allowDegradedPrinting */, true /* allowFillIn */, true  /* allowModifyAnnotations */, true /* allowModifyContents */, true /* allowPrinting */, true /* allowScreenReaders */);
		}
		/// <summary>
		/// The certificate comes from a PKCS#12 file opened with certificatePassword; a wrong
		/// password surfaces as an Exception wrapping the CryptographicException.
		/// </summary>
		public void SignPdfEx(string printerName, string inputFileName, string outputFileName, string certificateFileName, string certificatePassword, string signReason, string signContact, string signLocation, bool displaySignature, float signLLX, float signLLY, float signRUX, float signRUY, int signPage, string ownerPassword, string userPassword, string encryptionType, bool allowAssembly, bool allowCopy, bool allowDegradedPrinting, bool allowFillIn, bool allowModifyAnnotations, bool allowModifyContents, bool allowPrinting, bool allowScreenReaders)
		{
			PdfUtil.EncryptionType et = GetEncryptionTypeFromString(encryptionType);
			PdfUtil.SignPdf(printerName, inputFileName, outputFileName, certificateFileName, certificatePassword, signReason, signContact, signLocation, displaySignature, signLLX, signLLY, signRUX, signRUY, signPage, ownerPassword, userPassword, et, allowAssembly, allowCopy, allowDegradedPrinting, allowFillIn, allowModifyAnnotations, allowModifyContents, allowPrinting, allowScreenReaders);
		}

		/// <summary>
		/// Lower-cases the text without trimming it: "AES128" gives AES128bit and "40" gives
		/// Standard40bit, while null, empty, " aes128 " or any other text gives None.
		/// </summary>
		private static PdfUtil.EncryptionType GetEncryptionTypeFromString(string encryptionType)
		{
			if (string.IsNullOrEmpty(encryptionType))
				return PdfUtil.EncryptionType.None;

			PdfUtil.EncryptionType et = PdfUtil.EncryptionType.None;
			switch (encryptionType.ToLower())
			{
				case "40":
					et = PdfUtil.EncryptionType.Standard40bit;
					break;
				case "128":
					et = PdfUtil.EncryptionType.Standard128bit;
					break;
				case "aes128":
					et = PdfUtil.EncryptionType.AES128bit;
					break;
				case "aes256":
					et = PdfUtil.EncryptionType.AES256bit;
					break;
				default:
					et = PdfUtil.EncryptionType.None;
					break;
			}
			return et;
		}

		/// <summary>
		/// Like SignPdf, but the certificate is picked by thumbprint from a store whose name and
		/// location are passed on as text.
		/// </summary>
		public void SignPdfByThumbprint(string printerName, string inputFileName, string outputFileName, string certificateThumbprint, string certificateStoreName, string certificateStoreLocation, string signReason, string signContact, string signLocation, bool displaySignature, float signLLX, float signLLY, float signRUX, float signRUY, int signPage)
		{
			SignPdfByThumbprintEx(printerName, inputFileName, outputFileName, certificateThumbprint, certificateStoreName, certificateStoreLocation, signReason, signContact, signLocation, displaySignature, signLLX, signLLY, signRUX, signRUY, signPage, null /* ownerPassword */, null  /* userPassword */, null /* encryptionType */, true /* allowAssembly */, true /* allowCopy */, true /* allowDegradedPrinting */, true /* allowFillIn */, true  /* allowModifyAnnotations */, true /* allowModifyContents */, true /* allowPrinting */, true /* allowScreenReaders */);
		}

		public void SignPdfByThumbprintEx(string printerName, string inputFileName, string outputFileName, string certificateThumbprint, string certificateStoreName, string certificateStoreLocation, string signReason, string signContact, string signLocation, bool displaySignature, float signLLX, float signLLY, float signRUX, float signRUY, int signPage, string ownerPassword, string userPassword, string encryptionType, bool allowAssembly, bool allowCopy, bool allowDegradedPrinting, bool allowFillIn, bool allowModifyAnnotations, bool allowModifyContents, bool allowPrinting, bool allowScreenReaders)
		{
			PdfUtil.EncryptionType et = GetEncryptionTypeFromString(encryptionType);
			PdfInternal.Signature.SignPdfByThumbprint(printerName, inputFileName, outputFileName, certificateThumbprint, certificateStoreName, certificateStoreLocation, signReason, signContact, signLocation, displaySignature, signLLX, signLLY, signRUX, signRUY, signPage, ownerPassword, userPassword, et, allowAssembly, allowCopy, allowDegradedPrinting, allowFillIn, allowModifyAnnotations, allowModifyContents, allowPrinting, allowScreenReaders);
		}

		/// <summary>
		/// The strength text is parsed by GetEncryptionTypeFromString, so unknown text means no
		/// encryption.
		/// </summary>
		public void EncryptPdf(string printerName, string inputFileName, string outputFileName, string ownerPassword, string userPassword, string encryptionType, bool allowAssembly, bool allowCopy, bool allowDegradedPrinting, bool allowFillIn, bool allowModifyAnnotations, bool allowModifyContents, bool allowPrinting, bool allowScreenReaders)
		{
			PdfUtil.EncryptionType et = GetEncryptionTypeFromString(encryptionType);
			PdfInternal.Signature.EncryptPdf(printerName, inputFileName, outputFileName, ownerPassword, userPassword, et, allowAssembly, allowCopy, allowDegradedPrinting, allowFillIn, allowModifyAnnotations, allowModifyContents, allowPrinting, allowScreenReaders);
		}

		/// <summary>
		/// Keeps the encoding of an existing file; a new file is written as UTF-16 with a byte
		/// order mark.
		/// </summary>
		public void WriteIniString(string fileName, string sectionName, string valueName, string value)
		{
			PdfUtil.WriteIniString(fileName, sectionName, valueName, value);
		}

		/// <summary>
		/// A missing file loads as empty, so defaultValue comes back.
		/// </summary>
		public string ReadIniString(string fileName, string sectionName, string valueName, string defaultValue)
		{
			return PdfUtil.ReadIniString(fileName, sectionName, valueName, defaultValue);
		}

		/// <summary>
		/// Trims and lower-cases the kind, so " PStill " matches; an unknown kind maps to None, for
		/// which PdfUtil.HasDistiller returns false.
		/// </summary>
		public bool HasDistiller(string printerName, string distillerType)
		{
			PdfUtil.DistillerType dt = PdfUtil.DistillerType.None;
			switch (distillerType.ToLower().Trim())
			{
				case "ghostscript":
					dt = PdfUtil.DistillerType.Ghostscript;
					break;
				case "pstill":
					dt = PdfUtil.DistillerType.PStill;
					break;
				case "normalizer":
					dt = PdfUtil.DistillerType.Normalizer;
					break;
				default:
					dt = PdfUtil.DistillerType.None;
					break;
			}

			return PdfUtil.HasDistiller(printerName, dt);
		}

		/// <summary>
		/// The printer name of a fresh PrinterSettings instance, which is the system default
		/// printer.
		/// </summary>
		public string GetWindowsDefaultPrinterName()
		{
			return PdfUtil.GetWindowsDefaultPrinterName();
		}
		/// <summary>
		/// True unless the printer's global settings hold AllowExecute set to no, in any letter
		/// case.
		/// </summary>
		public bool AllowExecute(string printerName)
		{
			return PdfUtil.AllowExecute(printerName);
		}
	}
}
