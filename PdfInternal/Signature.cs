/*
 * Signs PDF files with an X.509 certificate and sets their PDFsharp encryption and permissions.
 * SignPdfByThumbprint looks the certificate up in a Windows certificate store and passes it to
 * Sign. Sign opens the input for modification, registers a SHA-256 signer with the reason,
 * contact, location and optional visible rectangle, then runs Encrypt on the same open document
 * before saving. EncryptPdf follows the same open, Encrypt and save path without signing, so in
 * both cases one file is written with the final signing and encryption state.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Signatures;
using PdfSharp.Snippets.Font;

namespace solroNor.PdfInternal
{
	/// <summary>
	/// Signs and encrypts PDF files with PDFsharp.
	/// </summary>
	public static class Signature
	{
		/// <summary>
		/// Runs once, before Signature is first used; a resolver that is already installed is kept,
		/// so a host that sets its own beforehand keeps it.
		/// </summary>
		static Signature() {
			// The appearance of a visible signature needs a font that every machine has.
			if( GlobalFontSettings.FontResolver == null ) GlobalFontSettings.FontResolver = new FailsafeFontResolver();
		}

		/// <summary>
		/// Signs with a certificate of the named store, found by its thumbprint.
		/// </summary>
		public static void SignPdfByThumbprint( string printerName, string inputFileName, string outputFileName, string certificateThumbprint, string certificateStoreName, string certificateStoreLocation, string signReason, string signContact, string signLocation, bool displaySignature, float signLLX, float signLLY, float signRUX, float signRUY, int signPage, string ownerPassword, string userPassword, PdfUtil.EncryptionType encryptionType, bool allowAssembly, bool allowCopy, bool allowDegradedPrinting, bool allowFillIn, bool allowModifyAnnotations, bool allowModifyContents, bool allowPrinting, bool allowScreenReaders ) {
			// Names are parsed ignoring case; a name that is not a member of the enum throws
			// ArgumentException before any store is opened.
			X509Store store = new X509Store( (StoreName)Enum.Parse( typeof( StoreName ), certificateStoreName, true ), (StoreLocation)Enum.Parse( typeof( StoreLocation ), certificateStoreLocation, true ) );
			store.Open( OpenFlags.ReadOnly );
			try {
				// Spaces are removed so a thumbprint copied with spaces still matches. With
				// validOnly false, expired or untrusted certificates are found as well, and when
				// several match, the first is used.
				X509Certificate2Collection found = store.Certificates.Find( X509FindType.FindByThumbprint, certificateThumbprint.Replace( " ", "" ), false );
				if( found.Count == 0 ) throw new Exception( string.Format( "The certificate with thumbprint '{0}' was not found in the store {1} of {2}.", certificateThumbprint, certificateStoreName, certificateStoreLocation ) );
				Sign( found[0], inputFileName, outputFileName, signReason, signContact, signLocation, displaySignature, signLLX, signLLY, signRUX, signRUY, signPage, ownerPassword, userPassword, encryptionType, allowAssembly, allowCopy, allowDegradedPrinting, allowFillIn, allowModifyAnnotations, allowModifyContents, allowPrinting, allowScreenReaders );
			}
			finally {
				store.Close();
			}
		}

		public static void EncryptPdf( string printerName, string inputFileName, string outputFileName, string ownerPassword, string userPassword, PdfUtil.EncryptionType encryptionType, bool allowAssembly, bool allowCopy, bool allowDegradedPrinting, bool allowFillIn, bool allowModifyAnnotations, bool allowModifyContents, bool allowPrinting, bool allowScreenReaders ) {
			// Modify mode lets the document be changed and then written to outputFileName; with
			// EncryptionType.None it is saved unencrypted.
			using( PdfDocument document = PdfReader.Open( inputFileName, PdfDocumentOpenMode.Modify ) ) {
				Encrypt( document, ownerPassword, userPassword, encryptionType, allowAssembly, allowCopy, allowDegradedPrinting, allowFillIn, allowModifyAnnotations, allowModifyContents, allowPrinting, allowScreenReaders );
				document.Save( outputFileName );
			}
		}

		/// <summary>
		/// Signs the document, with the signature shown in the rectangle on the page (counted from 1)
		/// when displaySignature is set, and encrypts it as EncryptPdf does.
		/// </summary>
		internal static void Sign( X509Certificate2 certificate, string inputFileName, string outputFileName, string signReason, string signContact, string signLocation, bool displaySignature, float signLLX, float signLLY, float signRUX, float signRUY, int signPage, string ownerPassword, string userPassword, PdfUtil.EncryptionType encryptionType, bool allowAssembly, bool allowCopy, bool allowDegradedPrinting, bool allowFillIn, bool allowModifyAnnotations, bool allowModifyContents, bool allowPrinting, bool allowScreenReaders ) {
			// Checked before the file is opened, so a certificate without a key fails before any
			// output is written.
			if( !certificate.HasPrivateKey ) throw new Exception( "The certificate '" + certificate.Subject + "' has no private key to sign with." );
			using( PdfDocument document = PdfReader.Open( inputFileName, PdfDocumentOpenMode.Modify ) ) {
				// signPage 3 gives index 2, while signPage 0 or any negative value gives index 0.
				int pageIndex = Math.Max( signPage, 1 ) - 1;
				// pageHeight converts the PDF lower-left y into XRect's top-left y: on an
				// 842-point page with signLLY 100 and signRUY 150, the rectangle starts at y 692
				// and is 50 high. Past the last page, the height of the last page is used.
				double pageHeight = document.Pages[Math.Min( pageIndex, document.PageCount - 1 )].Height.Point;
				// The rectangle is given in PDF coordinates, from the lower left corner of the page; an
				// invisible signature has an empty one.
				DigitalSignatureOptions options = new DigitalSignatureOptions {
					Reason = signReason,
					ContactInfo = signContact,
					Location = signLocation,
					PageIndex = displaySignature ? pageIndex : 0,
					Rectangle = displaySignature ? new XRect( signLLX, pageHeight - signRUY, signRUX - signLLX, signRUY - signLLY ) : new XRect( 0, 0, 0, 0 )
				};
				// The signer is only attached to the document here and does its work when the
				// document is saved, so Encrypt and Save still follow on the same instance.
				DigitalSignatureHandler.ForDocument( document, new PdfSharpDefaultSigner( certificate, PdfMessageDigestType.SHA256, null ), options );
				Encrypt( document, ownerPassword, userPassword, encryptionType, allowAssembly, allowCopy, allowDegradedPrinting, allowFillIn, allowModifyAnnotations, allowModifyContents, allowPrinting, allowScreenReaders );
				document.Save( outputFileName );
			}
		}

		private static void Encrypt( PdfDocument document, string ownerPassword, string userPassword, PdfUtil.EncryptionType encryptionType, bool allowAssembly, bool allowCopy, bool allowDegradedPrinting, bool allowFillIn, bool allowModifyAnnotations, bool allowModifyContents, bool allowPrinting, bool allowScreenReaders ) {
			// None returns before any password or permission is set, so the permission arguments
			// then have no effect.
			if( encryptionType == PdfUtil.EncryptionType.None ) return;

			// A null or empty password is skipped, which leaves PDFsharp's own value for it in
			// place.
			if( !string.IsNullOrEmpty( ownerPassword ) ) document.SecuritySettings.OwnerPassword = ownerPassword;
			if( !string.IsNullOrEmpty( userPassword ) ) document.SecuritySettings.UserPassword = userPassword;
			document.SecuritySettings.PermitAssembleDocument = allowAssembly;
			document.SecuritySettings.PermitExtractContent = allowCopy;
			// Degraded printing alone grants PermitPrint without PermitFullQualityPrint:
			// allowPrinting false with allowDegradedPrinting true allows low-quality printing
			// only.
			document.SecuritySettings.PermitPrint = allowPrinting || allowDegradedPrinting;
			document.SecuritySettings.PermitFullQualityPrint = allowPrinting;
			document.SecuritySettings.PermitFormsFill = allowFillIn;
			document.SecuritySettings.PermitAnnotations = allowModifyAnnotations;
			document.SecuritySettings.PermitModifyDocument = allowModifyContents;
			// allowScreenReaders is not set: PDFsharp follows PDF 2.0, which always grants extraction
			// for accessibility.
			switch( encryptionType ) {
			case PdfUtil.EncryptionType.Standard40bit:
				document.SecurityHandler.SetEncryptionToV1();
				break;
			case PdfUtil.EncryptionType.Standard128bit:
				document.SecurityHandler.SetEncryptionToV2With128Bits();
				break;
			case PdfUtil.EncryptionType.AES128bit:
				document.SecurityHandler.SetEncryptionToV4UsingAES( true );
				break;
			// Any type not named above falls to V5, which is AES with 256-bit keys.
			default:
				document.SecurityHandler.SetEncryptionToV5( true );
				break;
			}
		}
	}
}
