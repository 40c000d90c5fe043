/*
 * Keeps the "PDF Printer" section of a per-printer INI-style file in memory as `_cfg`, and loads,
 * writes or deletes that file. The path comes from a chain: the file type picks the base folder in
 * `GetSettingsFilePath`, then `GetSettingsFileName` builds the name, which depends on the
 * printer's major version. In the bool overloads true means RunOnce and false means User, and the
 * parameterless overloads use true. `PrinterName` must be non-empty before any path is built;
 * `Init` sets it to the default printer.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Globalization;

using solroNor.Configuration;
using solroNor.PdfInternal;

namespace solroNor.PdfWriter
{
	[ComVisible(false)]
	public class PdfSettings
	{
		#region Constructor
		public PdfSettings()
		{
			// Sets the printer name and an empty dictionary so the object is usable before any
			// load.
			Init();
		}

		#endregion

		#region Public Methods

		public void Init() {
			_printername = PdfUtil.DefaultPrinterName;
			_cfg = new ValueDictionary();
		}

		public void LoadSettings() { LoadSettings( true ); }
		
		public void LoadSettings( bool isRunOnce ) {
			LoadSettings( ( isRunOnce ? PdfSettingsFileType.RunOnce : PdfSettingsFileType.User ) );
		}
		
		public void LoadSettings( PdfSettingsFileType settingsFileType ) {
			LoadSettings( GetSettingsFilePath( settingsFileType ) );
		}
		
		/// <summary>
		/// A missing file is not an error: the values simply become empty. Other load failures
		/// propagate.
		/// </summary>
		public void LoadSettings( string fileName ) {
			ConfigurationFile config = new ConfigurationFile();
		
			config.FileName = fileName;
			try {
				config.Load();
			}
			catch( FileNotFoundException ){
				// The file does not exist. Forget about it.
				config.Clear();
			}
			catch( Exception ex ){
				throw( ex );
			}

			// Only the "PDF Printer" section is kept. Any other sections in the file are dropped,
			// and a file without this section yields an empty dictionary.
			if( config.Sections.ContainsKey( "PDF Printer" ) ){
				_cfg = config.Sections["PDF Printer"];
			} else {
				_cfg = new ValueDictionary();
			}
		}
		
		public void WriteSettings() { WriteSettings( true ); }
		
		public void WriteSettings( bool isRunOnce ) {
			WriteSettings( ( isRunOnce ? PdfSettingsFileType.RunOnce : PdfSettingsFileType.User ) );
		}

		public void WriteSettings( PdfSettingsFileType settingsFileType ) {
			WriteSettings( GetSettingsFilePath( settingsFileType ) );
		}
		
		/// <summary>
		/// The new configuration holds only the "PDF Printer" section, built from the current
		/// `_cfg`.
		/// </summary>
		public void WriteSettings( string fileName ) {
			ConfigurationFile config = new ConfigurationFile();
			
			config.FileName = fileName;
			// Version 7 and later printers use `_encoding` (UTF-16 little-endian with a byte order
			// mark). Older ones get UTF-16 little-endian without a byte order mark.
			if( PdfUtil.GetPrinterVersionInfo( _printername ).FileMajorPart >= 7 ) {
				config.Encoding	= _encoding;
			}
			else {
				System.Text.UnicodeEncoding encoding = new System.Text.UnicodeEncoding( false, false );
				config.Encoding = encoding;
			}
			config.Sections.Add( "PDF Printer", _cfg );

			// Creates the target folder first, since the per-printer folder may not exist yet on
			// first save.
			ValidateFolder( Path.GetDirectoryName( fileName ), true );

			config.Save();
		}
		
		public void RemoveSettings() { RemoveSettings( true ); }

		public void RemoveSettings( bool isRunOnce ) {
			RemoveSettings( ( isRunOnce ? PdfSettingsFileType.RunOnce : PdfSettingsFileType.User ) );
		}
		
		public void RemoveSettings( PdfSettingsFileType settingsFileType ) {
			RemoveSettings( GetSettingsFilePath( settingsFileType ) );
		}
		
		/// <summary>
		/// Does nothing if the file is absent.
		/// </summary>
		public void RemoveSettings( string fileName ) { if( File.Exists( fileName ) ) File.Delete( fileName ); }

		/// <summary>
		/// Adds the key if new and overwrites it otherwise, so a repeated name replaces the earlier
		/// value.
		/// </summary>
		public void SetValue( string configName, string configValue ) {
			if( _cfg.ContainsKey( configName ) ) {
				_cfg[ configName ] = configValue;
			} else {
				_cfg.Add( configName, configValue );
			}
		}

		public string GetValue( string configName ) {
			if( _cfg.ContainsKey( configName ) ) {
				return _cfg[ configName ];
			} else {
				// A missing key gives null, which callers can tell apart from a stored empty
				// string.
				return null;
			}
		}
	
		#endregion

		#region Public Properties

		public string PrinterName {
			get{ return _printername; }
			set{ _printername = value; }
		}

		//
		// Easy access
		//
		public string GetSettingsFilePath( PdfSettingsFileType settingsFileType ) { return GetSettingsFilePath( settingsFileType, null ); }

		public string GetSettingsFilePath( PdfSettingsFileType settingsFileType, string documentName ) {
			if( string.IsNullOrEmpty(_printername) ) throw new Exception( "The PrinterName property must be set before calling the GetSettingsFilePath method." );

			string filePath;
			switch( settingsFileType ){
				case PdfSettingsFileType.Defaults:
				case PdfSettingsFileType.Global:
					filePath = solroNor.PdfInternal.Folders.GetCommonApplicationDataFolder( PrinterName ) + @"\PDF Writer\" + PdfSettings.ValidFolderName( _printername, true ) + @"\" + GetSettingsFileName( settingsFileType, documentName );
					break;
				case PdfSettingsFileType.Settings:
				case PdfSettingsFileType.User:
					filePath = solroNor.PdfInternal.Folders.GetApplicationDataFolder( PrinterName );
					if( string.IsNullOrEmpty( filePath ) ) {
						filePath = solroNor.PdfInternal.Folders.GetCommonApplicationDataFolder( PrinterName );
					}
					filePath = filePath + @"\PDF Writer\" + PdfSettings.ValidFolderName( _printername, true ) + @"\" + GetSettingsFileName( settingsFileType, documentName );
					break;
				case PdfSettingsFileType.RunOnce:
					filePath = Folders.GetLocalApplicationDataFolder( PrinterName );
					if( string.IsNullOrEmpty( filePath ) ) {
						filePath = solroNor.PdfInternal.Folders.GetCommonApplicationDataFolder( PrinterName );
					}
					filePath = filePath+ @"\PDF Writer\" + PdfSettings.ValidFolderName( _printername, true ) + @"\" + GetSettingsFileName( settingsFileType, documentName );
					break;
				default:
					throw new Exception( "Unknown settingsFileType parameter value." ); 
			}
			return filePath;
		}
		
		public string GetSettingsFilePath( bool isRunOnce ) { return GetSettingsFilePath( ( isRunOnce ? PdfSettingsFileType.RunOnce : PdfSettingsFileType.User ) ); }
		
		//
		//  Private Methods
		//      
		private string GetSettingsFileName( PdfSettingsFileType settingsFileType ) { return GetSettingsFileName( settingsFileType, null ); }

		/// <summary>
		/// Version 7 and later give "&lt;type&gt;.ini", or "&lt;type&gt;_&lt;escaped
		/// document&gt;.ini" when a document name is given; for example, "My Doc" gives
		/// "user_My%20Doc.ini". Older versions give "&lt;type&gt;@&lt;escaped printer&gt;.ini" and
		/// ignore the document name. The version info is read on every call.
		/// </summary>
		private string GetSettingsFileName( PdfSettingsFileType settingsFileType, string documentName ) {
			if( string.IsNullOrEmpty( _printername ) ) throw new Exception( "The PrinterName property must be set before calling the GetSettingsFileName method." );
			
			FileVersionInfo versionInfo = PdfUtil.GetPrinterVersionInfo( _printername );

			string settings;
			switch( settingsFileType ){
				case PdfSettingsFileType.Settings:
					settings = "settings";
					break;
				case PdfSettingsFileType.RunOnce:
					settings = "runonce";
					break;
				case PdfSettingsFileType.Defaults:
					settings = "defaults";
					break;
				case PdfSettingsFileType.Global:
					settings = "global";
					break;
				case PdfSettingsFileType.User:
					settings = "user";
					break;
				default:
					throw new Exception( "Unknown settingsFileType parameter value." );
			}

			string fileName;
			if( versionInfo.FileMajorPart >= 7 ) {
				if( documentName == null ) {
					fileName = settings + ".ini";
				}
				else {
					fileName = settings + "_" + Uri.EscapeDataString( documentName ) + ".ini";
				}
			}
			else {
				fileName = settings + @"@" + ValidFileName( _printername, true ) + @".ini";
			}

			return( fileName );
		}

		private string GetSettingsFileName( bool isRunOnce ) { return GetSettingsFileName( ( isRunOnce ? PdfSettingsFileType.RunOnce : PdfSettingsFileType.User ) ); }

		#endregion

		#region Public Properties
		
		//
		// General class properteh
		//
		public string Version { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }
		
		/// <summary>
		/// The version is fetched once and cached. It is fetched again only while the cached value
		/// is empty.
		/// </summary>
		public string PrinterVersion { get {
			if( string.IsNullOrEmpty( _PrinterVersion ) ) {
				if( string.IsNullOrEmpty(_printername) ) throw new Exception( "The PrinterName property must be set before getting the PrinterVersion property." );

				_PrinterVersion = PdfUtil.GetPrinterVersion( PrinterName );
			}

			return _PrinterVersion;
		} }
	
		#endregion

		//
		// Class functions.
		//
		private static string ValidFileName( string fileName, bool urlStyle ) {
			// Each of these nine characters is replaced, either by "_" or in URL style by "%" and
			// its code in two lowercase hex digits; for example '?' (63) becomes "%3f". Trailing
			// dots are then removed, so "Name.." becomes "Name".
			string illegalChars = "\\/:*?\"<>|";
			
			if( fileName == null ) return null;
			
			string validFileName = fileName;
			
			for( int charCounter = 0; charCounter < illegalChars.Length; charCounter++ ) {
				string replaceChars;
				if( urlStyle ) {
					replaceChars = string.Format( CultureInfo.InvariantCulture, "%{0:x2}", (int)illegalChars[ charCounter ] );
				} else {
					replaceChars = "_";
				}

				validFileName = validFileName.Replace( illegalChars[ charCounter ].ToString(), replaceChars );
			}
			
			// The Beta Installer Application Data Folder Destination field erroneously
			// contained a number of dots appended to the end of the folder name.
			// This happend because we failed to remove the chars that normally conclude
			// a sentence. Hence a workaround is to remove trailing dots here.
			validFileName = validFileName.TrimEnd( '.' );

			return validFileName;
		}

		/// <summary>
		/// Always passes true, so folder names use the URL-style escaping whatever `urlStyle` says.
		/// </summary>
		private static string ValidFolderName( string folderName, bool urlStyle ) { return( ValidFileName( folderName, true ) ); }

		/// <summary>
		/// Returns whether the folder exists after the optional create attempt.
		/// </summary>
		private static bool ValidateFolder( string folder, bool createIfNotExists ) {
			if( !Directory.Exists( folder ) & createIfNotExists ) {
				Directory.CreateDirectory( folder );
				Directory.Exists( folder );
			}
			return Directory.Exists( folder );
		}
		//
		// Class variables.
		//
		private string _printername;
		/// <summary>
		/// Holds the current key/value pairs that `GetValue`, `SetValue` and `WriteSettings` work
		/// on. After a load it is the loaded file's own section object.
		/// </summary>
		private ValueDictionary _cfg;
		private string _PrinterVersion;

        private Encoding _encoding = Encoding.Unicode;
	}
}
