/*
 * Wraps one private `PdfSettings` instance for COM clients. Each member forwards to it, so the
 * printer name and loaded values persist between calls on the same COM object. A client sets
 * `PrinterName` if the default printer is not wanted, then loads, reads or changes values, and
 * writes them back. `GetSettingsFilePathEx2` is the only member that adds logic: it maps a type
 * name string to the settings file type.
 */
using System;
using System.Runtime.InteropServices;

namespace solroNor.PdfWriter
{
	[ClassInterface(ClassInterfaceType.AutoDual),Guid("72A01EDF-0E6B-40E0-B50E-1B3C5CC740BF"),ProgId("solroNor.PdfSettings")]
	[ComVisible(true)]
	public class ComPdfSettings :IPdfSettings
	{
		#region IPdfSettings Members

		public string Version { get{ return _settings.Version; } }

		public string PrinterVersion { get{ return _settings.PrinterVersion; } }

		/// <summary>
		/// Replaces the value dictionary and resets `PrinterName` to the default printer, so
		/// unsaved values are lost.
		/// </summary>
		public void Init() { _settings.Init();  }
		
		public void LoadSettings( bool isRunOnce ) { _settings.LoadSettings( isRunOnce ); }

		public void LoadSettingsFile( string fileName ) { _settings.LoadSettings( fileName ); }

		public void WriteSettings( bool isRunOnce ) { _settings.WriteSettings( isRunOnce ); }

		public void WriteSettingsFile( string fileName ) { _settings.WriteSettings( fileName ); }
		
		public void RemoveSettings( bool isRunOnce ) { _settings.RemoveSettings( isRunOnce ); }

		public void RemoveSettingsFile( string fileName ) { _settings.RemoveSettings( fileName ); }

		
		public string GetValue( string configName ) { return _settings.GetValue( configName ); }
		
		public void SetValue( string configName, string configValue ) { _settings.SetValue( configName, configValue ); }
		
		public string PrinterName {
			get { return _settings.PrinterName; }
			set { _settings.PrinterName = value; }
		}
		
		public string GetSettingsFilePath( bool isRunOnce ) { return _settings.GetSettingsFilePath( isRunOnce ); }

		/// <summary>
		/// Passes a null document name, which gives the plain file name without a document suffix.
		/// </summary>
		public string GetSettingsFilePathEx( string settingsFileType ) { return GetSettingsFilePathEx2( settingsFileType, null ); }

		/// <summary>
		/// The type name is matched case-insensitively. An empty string means "settings", so "" and
		/// "Settings" give the same path.
		/// </summary>
		public string GetSettingsFilePathEx2( string settingsFileType, string documentName ) {
			string fileName;
			try{
				switch( settingsFileType.ToLower() ){
				case "":
				case "settings":
					fileName =_settings.GetSettingsFilePath( PdfSettingsFileType.Settings, documentName );
					break;
				case "user":
					fileName =_settings.GetSettingsFilePath( PdfSettingsFileType.User, documentName );
					break;
				case "runonce":
					fileName =_settings.GetSettingsFilePath( PdfSettingsFileType.RunOnce, documentName );
					break;
				case "defaults":
					fileName =_settings.GetSettingsFilePath( PdfSettingsFileType.Defaults, documentName );
					break;
				case "global":
					fileName =_settings.GetSettingsFilePath( PdfSettingsFileType.Global, documentName );
					break;
				default:
					throw new COMException( string.Format( "Unknown parameter '{0}' in call to GetSettingsFilePathEx.", settingsFileType ) );
				}
			}
			catch(Exception ex){
				// Every failure, including the unknown-type error above and a null type name, is
				// rethrown as a `COMException` carrying only the original message.
				throw new COMException( ex.Message );
			}

			return fileName;
		}

		#endregion
		//
		// Class variables.
		//
		private PdfSettings _settings = new PdfSettings();
	}
}
