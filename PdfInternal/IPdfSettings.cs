/*
 * Declares the dual COM interface for a printer's settings: values read and set by name, and
 * loaded from, written to or removed from a named settings file or the printer's own files.
 * PrinterName is set before the printer's files are located, as Macros.Counter does before
 * GetSettingsFilePath.
 */
using System.Runtime.InteropServices;

namespace solroNor.PdfWriter
{
	/// <summary>
	/// COM interface of ComPdfSettings.
	/// </summary>
	[Guid("5C6D0E4A-8B2F-4B1D-9A57-2E0F6C3B7D11"),InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IPdfSettings
	{
		string Version { get; }
		string PrinterVersion { get; }
		void Init();
		void LoadSettings( bool isRunOnce );
		void LoadSettingsFile( string fileName );
		void WriteSettings( bool isRunOnce );
		void WriteSettingsFile( string fileName );
		void RemoveSettings( bool isRunOnce );
		void RemoveSettingsFile( string fileName );
		string GetValue( string configName );
		void SetValue( string configName, string configValue );
		string PrinterName { get; set; }
		string GetSettingsFilePath( bool isRunOnce );
		string GetSettingsFilePathEx( string settingsFileType );
		string GetSettingsFilePathEx2( string settingsFileType, string documentName );
	}
}
